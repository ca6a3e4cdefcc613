using System.Text.Json;

/// <summary>
/// Maps each property name to plain lowercase with no separator, so ContentResolution becomes
/// contentresolution.
/// </summary>
public class LowercaseNamingPolicy : JsonNamingPolicy
{
    public override string ConvertName(string name)
    {
        return name.ToLower(); // Convert keys to lowercase
    }
}
