/// <summary>
/// Serializable data for one window: string ids, title, URL, and arrays for placement and
/// resolution.
/// </summary>
[System.Serializable]
public class WindowSettings
{
    public string workspaceId = "";
    public string appId = "";
    public string guid = "";
    public string title = "";
    public string url = "";
    public float[] position;
    public float[] scale;
    public int[] contentResolution;
}
