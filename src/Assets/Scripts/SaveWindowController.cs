/*
 * Saves a window's state into its app's settings on the server. UpdateApp looks up the app in the
 * published-apps JSON. Only for a container app with a matching id does it build the full settings
 * array through UpdateProps from the first workspace, send it as an app_update_state JSON-RPC
 * request, and then refetch all workspaces through the tracing helper. UpdateProps rewrites, drops
 * or appends the one entry keyed by the window GUID and copies every other entry unchanged.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using OpenTelemetry.Trace;
using UnityEngine;
using InitData;
using Activity = System.Diagnostics.Activity;

// a class that updates json with existing data app and window title

public class SaveWindowController : MonoBehaviour
{
    private PersistencyManager persistencyManager;
    private InitHttp initHttp;
    private void Awake()
    {
        persistencyManager = GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
    }

    /// <summary>
    /// Does nothing when the published-apps JSON has no "apps" property or the GUID contains
    /// "initial". Any exception is logged with its message and swallowed, so callers see a
    /// completed task.
    /// </summary>
    public async Task UpdateApp(bool isInstantiated, string workspaceId, string guid, string appId, string windowTitle, float[] newPosition, float[] newScale, int[] newContentResolution, string newUrl, bool isDeleted = false, int forceWorkspaceId = -1)
    {
        try
        {
            if (initHttp.jsonPublishedApps.TryGetProperty("apps", out JsonElement appsArray) && !guid.Contains("initial"))
            {
                foreach (JsonElement app in appsArray.EnumerateArray())
                {

                    // Only apps whose app_config holds a "container" property are considered.
                    if (app.TryGetProperty("app_config", out JsonElement appConfigElement) && appConfigElement.TryGetProperty("container", out JsonElement _))
                    {
                        var id = app.GetProperty("id");
                        if (id.GetString() == appId)
                        {
                            // The first workspace supplies both the existing settings and the
                            // WorkspaceId that is sent; the workspaceId argument only goes into
                            // the saved props.
                            Workspace workspace = initHttp.workspaces[0];

                            object[] props = UpdateProps(workspace,workspaceId, guid, appId, windowTitle, newPosition, newScale, newContentResolution, newUrl, isInstantiated, isDeleted, forceWorkspaceId);
                            UpdateAppStatePayload param = new UpdateAppStatePayload()
                            {
                                App = new UpdateAppState()
                                {
                                    Id = appId,
                                    WorkspaceId = workspace.Id,
                                    WindowPosition = null,
                                    Settings = props,
                                    Traceparent = System.Guid.NewGuid().ToString()
                                }
                            };

                            // Returns after the first matching app, so the request is sent at most
                            // once per call.
                            await initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_update_state", param);
                            // Refetches all workspaces, with isInitHttp set to false, once the
                            // update has been sent.
                            await TelemetryHelper.GetAllWorkspace(initHttp.ExecuteGetAllWorkspaceAsync, false);
                            return;
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("UpdateApp: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds the complete settings list for appId, not a delta. With stored entries A and B and
    /// guid B, the result is A and a new B; with isDeleted set, it is A alone; with guid C, it is
    /// A, B and a new C. A null workspace yields just the new entry, or an empty array when
    /// deleting.
    /// </summary>
    private object[] UpdateProps(Workspace workspace, string workspaceId, string guid, string appId, string windowTitle, float[] newPosition, float[] newSize, int[] newContentResolution, string newUrl, bool isInstantiated = false, bool isDeleted = false, int forceWorkspaceId = -1)
    {
        // ambil data settings
        bool isExist = false;
        List<object> props = new();
        if (workspace != null)
        {
            foreach (var app in workspace.Apps)
            {
                // Apps without settings, or with a different id, contribute nothing to the result.
                if (app.Value.Settings.HasValue)
                {
                    if (app.Value.Id.ToString() == appId)
                    {
                        var settings = app.Value.Settings.Value;
                        foreach (var s in settings.EnumerateArray())
                        {
                            // Every stored setting needs an "id" string; GetProperty throws if it
                            // is missing, and UpdateApp's catch logs that.
                            if (s.GetProperty("id").GetString() == guid)
                            {
                                var workspaceIds = new List<string>();
                                if (s.TryGetProperty("props", out JsonElement propsElement)
                                    && propsElement.TryGetProperty("workspaceid", out JsonElement workspaceIdsElement))
                                {
                                    try
                                    {
                                        workspaceIds = JsonSerializer.Deserialize<List<string>>(workspaceIdsElement.GetRawText()) ?? new List<string>();
                                    }
                                    catch (System.Exception)
                                    {
                                        workspaceIds = new List<string>();
                                    }
                                }
                                // Marks the entry as found even when deleting, which keeps the
                                // append step below from recreating it.
                                isExist = true;
                                if (!isDeleted)
                                {
                                    props.Add(new
                                    {
                                        id = guid,
                                        props = new
                                        {
                                            workspaceid = workspaceId,
                                            appid = appId,
                                            title = windowTitle,
                                            position = newPosition,
                                            size = newSize,
                                            contentresolution = newContentResolution,
                                            url = newUrl,
                                            order = 0,
                                        }
                                    });
                                }
                            }
                            else
                            {
                                // Entries for other windows are copied by deserializing their raw
                                // props JSON.
                                props.Add(new
                                {
                                    id = s.GetProperty("id").GetString(),
                                    props = JsonSerializer.Deserialize<object>(s.GetProperty("props").GetRawText())
                                });
                            }
                        }
                    }
                }
            }
        }

        // Reached only when no stored entry matched the GUID; order is 0 for both new and replaced
        // entries.
        if (!isExist && !isDeleted)
        {
            Debug.Log("added new settings");
            props.Add(new
            {
                id = guid,
                props = new
                {
                    workspaceid = workspaceId,
                    appid = appId,
                    title = windowTitle,
                    position = newPosition,
                    size = newSize,
                    contentresolution = newContentResolution,
                    url = newUrl,
                    order = 0,
                }
            });
        }
        return props.ToArray();
    }
}
