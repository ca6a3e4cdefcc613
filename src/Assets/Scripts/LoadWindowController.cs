/*
 * Restores saved windows at startup. After a three-second wait it walks the workspace named
 * "Main", reads each app's settings array of window records and respawns each one through
 * InstantiateApp with isLoaded true, so no new save is queued. Collected titles drive the splash
 * screen's progress display, and offsetTimer adds 2.5 seconds per spawned window to set how long
 * loading lasts. The finally block hides the splash screen and marks installation Ready on success
 * or failure. Start has to run first to fill the cached references.
 */
using InitData;
using OpenTelemetry.Trace;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vuplex.WebView;
using System.Threading.Tasks;

public class LoadWindowController : MonoBehaviour
{
    public List<string> listOfWindowTitles = new List<string>();
    private PersistencyManager persistencyManager;
    private InitHttp initHttp;
    private InstantiateWindowController instantiateWindowController;
    private WorkspaceController workspaceController;
    public float offsetTimer = 0;
    private HttpRequestNode httpRequestNode;

    public void Start()
    {
        persistencyManager = GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
        instantiateWindowController = persistencyManager.gameManager.instantiateWindowController;
        httpRequestNode = initHttp.httpRequestNode;
    }
    /// <summary>
    /// Returns void, so callers cannot await it; errors surface only through the log in the catch
    /// block.
    /// </summary>
    public async void LoadWorkspacesWithApps()
    {
        try
        {
            await Task.Delay(3000);
            initHttp.appInstallationStates = AppInstallationStates.InitializingWindow;
            float largestZ = 0f;
            foreach (Workspace workspace in initHttp.workspaces)
            {
                if (workspace == null || workspace.Name != "Main") continue;

                foreach (var app in workspace.Apps)
                {
                    // Apps with no settings, or settings that are not a JSON array, are skipped
                    // without being counted.
                    if (!app.Value.Settings.HasValue) continue;

                    var settings = app.Value.Settings.Value;
                    if (settings.ValueKind != JsonValueKind.Array) continue;

                    foreach (var element in settings.EnumerateArray())
                    {
                        // GetProperty throws when a key is missing; the outer catch then ends the
                        // whole load, leaving the remaining windows unrestored.
                        var properties = element.GetProperty("props");
                        var id = element.GetProperty("id").GetString();
                        var appid = properties.GetProperty("appid").GetString();
                        var position = properties.GetProperty("position");
                        var size = properties.GetProperty("size");
                        var name = properties.GetProperty("title").GetString();
                        var url = properties.GetProperty("url").GetString();
                        properties.GetProperty("workspaceid");

                        // Add window title to list
                        listOfWindowTitles.Add(name);

                        // Both position and size must be arrays of at least three numbers.
                        Vector3 vector3Position = new Vector3(position[0].GetSingle(), position[1].GetSingle(),
                            position[2].GetSingle());
                        Vector3 scale = new Vector3(size[0].GetSingle(), size[1].GetSingle(), size[2].GetSingle());

                        // Instantiate Portfolio from save files
                        if (url != ButtonName.Portal.ToString())
                        {
                            offsetTimer += 2.5f;
                            // Not awaited, so each window finishes its two-second webview setup
                            // while later records are already being spawned, one second apart.
                            persistencyManager.gameManager.instantiateWindowController.InstantiateApp(id, appid, name,
                                url, vector3Position, scale, isLoaded: true);

                            
                        }

                        if (vector3Position.z > largestZ)
                        {
                            largestZ = vector3Position.z;
                            Debug.Log($"largestZ: {largestZ}");
                        }

                        await Task.Delay(1000);
                    }
                }

                // Transition to loading window controller
                persistencyManager.gameManager.splashScreenController.UpdateVersionText("");
                
                if (listOfWindowTitles.Count > 0)
                {

                    StartCoroutine(persistencyManager.gameManager.splashScreenController.TrackLoadingProgress(listOfWindowTitles, 2.5f, (progress, currentTitle) =>
                    {
                        persistencyManager.gameManager.splashScreenController.UpdateLoadingText($"Initializing Window {currentTitle}...");
                        persistencyManager.gameManager.splashScreenController.UpdateProgress(progress * 100);
                    }));
                }
                else
                {
                    persistencyManager.gameManager.splashScreenController.UpdateLoadingText($"Starting OA-App...");
                }
                
                
                // Three spawned windows give offsetTimer 7.5, so this waits 7.5 * 1000 + 2000 =
                // 9500 ms. The timer is never reset, so it keeps growing across calls.
                await Task.Delay((int)(offsetTimer * 1000) + 2000);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error in LoadWorkspacesWithApps: " + ex.Message);
        }
        finally
        {
            persistencyManager.gameManager.splashScreenController.gameObject.SetActive(false);
            initHttp.appInstallationStates = AppInstallationStates.Ready;
        }
    }
}
