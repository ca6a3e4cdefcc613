/*
 * Holds one app status message read with System.Text.Json; each property maps to the snake_case
 * key named in its attribute. Keys missing from the JSON leave strings and arrays null, Active
 * false and Percentage 0.
 */
using System.Text.Json.Serialization;

public class AppResult
{
    [JsonPropertyName("action")]
    public string Action { get; set; }

    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; }

    [JsonPropertyName("active")]
    public bool Active { get; set; }

    [JsonPropertyName("position")]
    public string Position { get; set; }

    /// <summary>
    /// Array lengths are not checked here; readers index them directly.
    /// </summary>
    [JsonPropertyName("coordinates")]
    public float[] Coordinates { get; set; }

    [JsonPropertyName("size")]
    public float[] Size { get; set; }

    [JsonPropertyName("content_resolution")]
    public int[] ContentResolution { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("url")]
    public string Url { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("app_name")]
    public string AppName { get; set; }

    [JsonPropertyName("container_version")]
    public string ContainerVersion { get; set; }

    [JsonPropertyName("percentage")]
    public float Percentage { get; set; }
}
