public enum ControlWindowState
{
    Default, Hovered, Selected
}
