/*
 * System.Text.Json data classes for workspace and app requests. Each payload wraps its body under
 * an "app" or "workspace" key to match the expected request shape. Workspace models one workspace
 * record whose app_states map keys to App entries, and GetWorkspaces pulls a list of these out of
 * a response body.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace InitData
{
    public class CreateWorkspacePayload
    {
        [JsonPropertyName("workspace")]
        public CreateWorkspace Workspace { get; set; }
    }
    public class GetWorkspacePayload
    {
        [JsonPropertyName("workspace")]
        public GetWorkspace Workspace { get; set; }
    }
    public class GetWorkspace
    {
        [JsonPropertyName("traceparent")]
        public string Traceparent { get; set; }
    }
    public class InstallAppPayload
    {
        [JsonPropertyName("app")]
        public InstallApp App { get; set; }
    }
    public class ResumeAppPayload
    {
        [JsonPropertyName("app")]
        public ResumeApp App { get; set; }
    }
    public class StartAppPayload
    {
        [JsonPropertyName("app")]
        public StartApp App { get; set; }
    }
    public class StopAppPayload
    {
        [JsonPropertyName("app")]
        public StopApp App { get; set; }
    }
    public class SuspendAppPayload
    {
        [JsonPropertyName("app")]
        public SuspendApp App { get; set; }
    }
    public class UpdateAppPayload
    {
        [JsonPropertyName("app")]
        public UpdateApp App { get; set; }
    }
    
    [System.Serializable]
    public class UpdateAppStatePayload
    {
        [JsonPropertyName("app")]
        public UpdateAppState App { get; set; }
    }
    
    [System.Serializable]
    public class UpdateAppState
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("workspace_id")]
        public string WorkspaceId { get; set; }

        [JsonPropertyName("window_position")]
        public float[] WindowPosition { get; set; }

        /// <summary>
        /// Declared as object, so the serializer writes whatever runtime value is assigned.
        /// </summary>
        [JsonPropertyName("settings")]
        public object Settings { get; set; }
        
        [JsonPropertyName("traceparent")]
        public string Traceparent { get; set; }
    }
    public class UpdateWorkspacePayload
    {
        [JsonPropertyName("workspace")]
        public UpdateWorkspace Workspace { get; set; }
    }
    
    public class Workspace
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so it stays null when the "settings" key is absent.
        /// </summary>
        [JsonPropertyName("settings")]
        public JsonElement? Settings { get; set; }
        
        /// <summary>
        /// Keyed as in the JSON "app_states" object; LoadWindowController reads each value's
        /// Settings array to rebuild windows.
        /// </summary>
        [JsonPropertyName("app_states")]
        public Dictionary<string, App> Apps { get; set; }
        
        

        /// <summary>
        /// Never returns null. A body that is not an object, has no "workspaces" key, holds a
        /// non-array there, or fails to parse gives an empty list after logging. For example,
        /// {"workspaces":[{"id":"1","name":"Main"}]} yields one Workspace named Main.
        /// </summary>
        public static List<Workspace> GetWorkspaces(JsonElement Data)
        {
            try
            {
                if (Data.ValueKind == JsonValueKind.Object && Data.TryGetProperty("workspaces", out JsonElement workspaces))
                {
                    if (workspaces.ValueKind == JsonValueKind.Array)
                    {
                        // Case-insensitive matching also accepts keys whose casing differs from
                        // the attribute names.
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        return JsonSerializer.Deserialize<List<Workspace>>(workspaces.GetRawText(), options);
                    }
                    else
                    {
                        Debug.Log($"Unexpected workspaces element kind: {workspaces.ValueKind}");
                    }
                }
                else
                {
                    Debug.Log("Data does not contain a 'workspaces' property or is not an object");
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Error in GetWorkspaces: {ex.Message}");
            }

            return new List<Workspace>();
        }
    }
}
