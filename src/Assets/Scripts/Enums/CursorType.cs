public enum CursorType
{
    Mouse
}
