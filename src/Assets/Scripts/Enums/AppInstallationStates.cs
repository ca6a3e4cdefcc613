public enum AppInstallationStates
{
    Installing, Installed, Updating, Updated, InitializingWindow, Ready, Failed
}
