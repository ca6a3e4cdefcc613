public enum ZoomState
{
    ZoomIn, ZoomOut
}
