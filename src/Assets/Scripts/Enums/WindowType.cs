public enum WindowType
{
    App
}
