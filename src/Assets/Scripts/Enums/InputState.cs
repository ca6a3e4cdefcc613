public enum InputState
{
    Mouse, Trackpad
}
