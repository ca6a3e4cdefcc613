/*
 * Parameter objects for the JSON-RPC methods; the empty classes serialize as {} for calls that
 * take no fields.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace InitData
{
    public class App
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("settings")]
        public JsonElement? Settings { get; set; }
    }
    public class InstallApp
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }
    public class StartApp
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("workspace_id")]
        public string WorkspaceId { get; set; }
    }
    public class UpdateApp
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }
    public class CreateWorkspace { }
    public class ResumeApp { }
    public class StopApp { }
    public class SuspendApp { }
    public class UpdateWorkspace { }
}
