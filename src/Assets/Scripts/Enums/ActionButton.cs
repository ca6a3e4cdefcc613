public enum ActionButton
{
    TrueToSize, FullScreen, Close
}
