public enum ButtonName
{
    Portal
}
