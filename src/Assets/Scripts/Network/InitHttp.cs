/*
 * Runs the application's startup against a server and drives a chain of JSON-RPC calls from a
 * Unity component. Start waits one second, connects the WebSocket client, and sends a subscribe
 * message. It then fetches the published apps and runs an install pass and an update pass over the
 * same list. The update pass reloads the workspaces, and that reload starts the apps in the first
 * workspace. The steps share several fields: the published-apps JSON, the sorted workspace list,
 * the portfolio id, the current app name and the installation state pushed to the splash screen.
 * The workspace list must be loaded before ExecuteStartAppAsync runs, because it reads
 * workspaces[0].
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using InitData;
using static SimpleJRPC;

public class InitHttp : MonoBehaviour
{
    /// <summary>
    /// Resolved by tag in Start and used for the splash screen, persistency manager and
    /// container-apps controller; it stays null until Start runs.
    /// </summary>
    private GameManager gameManager;
    /// <summary>
    /// Start overwrites this with the HttpRequestNode on the same GameObject, so a value set in the
    /// Inspector is replaced.
    /// </summary>
    public HttpRequestNode httpRequestNode;

    /// <summary>
    /// Not assigned by this class; it must be set before initialization reaches ConnectAsync,
    /// otherwise that call throws NullReferenceException, which is logged and rethrown.
    /// </summary>
    public WebSocketClient _webSocketClient;

    /// <summary>
    /// Holds the last state reported; every change is followed at once by
    /// HandleOnAppInstallationStatesChanged so the splash screen sees the same value.
    /// </summary>
    public AppInstallationStates appInstallationStates;

    /// <summary>
    /// Filled by ExecuteGetAllWorkspaceAsync and sorted by Guid; ExecuteStartAppAsync takes its
    /// first element as the target workspace.
    /// </summary>
    public List<Workspace> workspaces;

    /// <summary>
    /// Holds the Data element of the published-apps response, stored by both the install and update
    /// passes and reread by ExecuteStartAppAsync. Until it is stored it is a default JsonElement,
    /// and TryGetProperty on that throws InvalidOperationException.
    /// </summary>
    public JsonElement jsonPublishedApps;

    /// <summary>
    /// Id of the app whose identifier is exactly "portfolio". The install pass sets it only for
    /// names containing "Portfolio"; the update pass sets it for any app that has a container
    /// setting.
    /// </summary>
    public string portfolioId;

    /// <summary>
    /// Overwritten by each matching app in every pass, so the last app whose name contains
    /// "Portfolio" wins.
    /// </summary>
    public string currentApp;


    /// <summary>
    /// Declared async void, so nothing awaits it; exceptions rethrown by the initialization chain
    /// stop here instead of reaching a caller.
    /// </summary>
    private async void Start()
    {
        // FindWithTag returns null when no object has the tag, so GetComponent then throws before
        // any tracing starts.
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        httpRequestNode = GetComponent<HttpRequestNode>();

        // Wraps the whole startup in one traced operation; the callback receives the Activity that
        // later steps tag and mark Ok or failed.
        await Telemetry.TracingUtility.TraceOperationAsync(
            "application.initialization",
            async (activity) =>
            {
                await InitializeApplicationAsync(activity);
            },
            new()
            {
                ["component"] = "InitHttp",
                ["operation.type"] = "application_startup",
                ["service.name"] = "oa-app"
            }
        );
    }
    /// <summary>
    /// Runs the connect, subscribe and fetch steps in sequence; a failure at any step is tagged on
    /// the activity, logged and rethrown.
    /// </summary>
    private async Task InitializeApplicationAsync(System.Diagnostics.Activity activity)
    {
        try
        {
            // Fixed one-second pause before the first network step.
            await Task.Delay(1000);

            activity?.SetTag("initialization.step", "websocket_connection");
            
            Telemetry.TracingUtility.AddEvent("websocket.connection.start",
                new() { ["step"] = "websocket_connection" });

            // The server address comes from the configuration singleton and is also recorded as a
            // tag on the activity.
            string webSocketServerAddress = Configuration.Instance.GetConfig().WebSocketServerAddress;

            activity?.SetTag("websocket.server_address", webSocketServerAddress);

            await _webSocketClient.ConnectAsync(webSocketServerAddress);

            // Builds a JSON-RPC 2.0 "subscribe" request with a fresh Guid id; that id is copied
            // into the telemetry event so the trace can be matched to this message.
            var subscriptionRequest = new JsonRpcRequest<string>("2.0", "subscribe", System.Guid.NewGuid(), new("Initialize Subscription"));
            Telemetry.TracingUtility.AddEvent("websocket.subscription.start",
                new() {
                    ["subscription.type"] = "Initialize Subscription",
                    ["message.id"] = subscriptionRequest.id.ToString()
                });

            // Only the send is awaited; no reply is read before the published apps are fetched.
            await _webSocketClient.SendMessageAsync(JsonSerializer.Serialize(subscriptionRequest));

            activity?.SetTag("initialization.step", "published_apps_fetch");
            Telemetry.TracingUtility.AddEvent("published_apps_fetch.start");

            try
            {
                // A failure here is tagged twice: once as published_apps_fetch in this catch, and
                // again as application.initialization by the outer catch after the rethrow.
                await TelemetryHelper.GetHttpPublishedApps(ExecuteGetHttpPublishedAppsAsync);
            }
            catch (System.Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "published_apps_fetch", true);
                Debug.LogError("UI setup failed: " + ex.Message);
                throw;
            }

            // Reached only when every step above completed without throwing.
            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);

            Telemetry.TracingUtility.AddEvent("application.initialization.completed");
        }
        catch (System.Exception ex)
        {
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "application.initialization", true);
            Debug.LogError("Application initialization failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Fetches the published apps, then runs the install pass and the update pass with the same
    /// Data. Install and update failures are tagged as non-fatal and swallowed, so update still
    /// runs after a failed install. Only a failed fetch propagates.
    /// </summary>
    private async Task ExecuteGetHttpPublishedAppsAsync(System.Diagnostics.Activity activity)
    {
        try
        {
            Telemetry.TracingUtility.AddEvent("published_apps.fetch.start");

            JsonRpcResponse publishedAppsResponse;
            try
            {
                // The method takes no parameters, so null is sent as the payload.
                publishedAppsResponse = await httpRequestNode.SendJsonRpcRequestAsync("appstore_get_published_apps", null);
            }
            catch (System.Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "published_apps.fetch", true);
                Debug.LogError("Failed to fetch published apps: " + ex.Message);
                throw;
            }

            // This tag is computed with null-conditionals, but the install and update calls below
            // read Result.Data directly. A null Result therefore throws inside each of their try
            // blocks and is logged as an install or update failure.
            activity?.SetTag("response.has_data", publishedAppsResponse.Result?.Data != null);

            Telemetry.TracingUtility.AddEvent("published_apps.fetch.completed",
                new() { ["response.has_data"] = publishedAppsResponse.Result?.Data != null });

            try
            {
                await TelemetryHelper.InstallApp(publishedAppsResponse.Result.Data, ExecuteInstallAppAsync);
            }
            catch (System.Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "install_app", false);
                Debug.LogError("Failed to install apps: " + ex.Message);
            }

            try
            {
                await TelemetryHelper.UpdateApp(publishedAppsResponse.Result.Data, ExecuteUpdateAppAsync);
            }
            catch (System.Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "update_app", false);
                Debug.LogError("Failed to update apps: " + ex.Message);
            }

            // Set even when install or update failed, because their catches do not rethrow.
            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
        }
        catch (System.Exception ex)
        {
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "published_apps.setup", true);
            Debug.LogError("ExecuteGetHttpPublishedAppsAsync failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Stores the response, then walks its "apps" array. Only apps with app_config.container and a
    /// name containing "Portfolio" are considered: a true value triggers an install request and a
    /// false value is counted as skipped. Example with three apps: A has no app_config, B is
    /// "Portfolio X" with container true, and C is "Portfolio Y" with container false. That gives
    /// total 3, container 1, skipped 1, and installed 0 or 1 depending on B's status.
    /// </summary>
    private async Task ExecuteInstallAppAsync(JsonElement response, System.Diagnostics.Activity activity)
    {
        // Assigned before the try, so the response stays stored for the start step even if this
        // pass fails.
        this.jsonPublishedApps = response;
        try
        {
            Debug.Log("getting a container app...\n");

            Telemetry.TracingUtility.AddEvent("app.installation.start");

            // With no "apps" property the loop and summary are skipped, yet the activity is still
            // marked Ok.
            if (response.TryGetProperty("apps", out JsonElement apps))
            {
                int totalApps = 0;
                int containerApps = 0;
                int installedApps = 0;
                int skippedApps = 0;

                // EnumerateArray throws if "apps" is not an array; that reaches the outer catch,
                // which sets the Failed state and rethrows.
                foreach (JsonElement app in apps.EnumerateArray())
                {
                    try
                    {
                        totalApps++;

                        if (app.TryGetProperty("app_config", out JsonElement appConfig) &&
                                appConfig.TryGetProperty("container", out JsonElement containerValue))
                        {
                            // GetProperty throws when "id" or "name" is missing; the per-app catch
                            // logs it and the loop moves to the next app.
                            string appId = app.GetProperty("id").GetString();
                            string appName = app.GetProperty("name").GetString();
                            
                            // string.Contains is ordinal and case-sensitive, so a name such as
                            // "portfolio app" does not match.
                            if(appName.Contains("Portfolio"))
                            {
                                // Set before the container check, so an app that is later skipped
                                // still becomes currentApp.
                                currentApp = appName;
                                
                                if (app.GetProperty("identifier").GetString() == "portfolio")
                                {
                                    portfolioId = appId;
                                }

                                // GetBoolean throws for anything other than JSON true or false;
                                // the per-app catch handles that.
                                if (containerValue.GetBoolean())
                                {
                                    containerApps++;

                                    var installAppPayload = new InstallAppPayload
                                    {
                                        App = new InstallApp { Id = appId }
                                    };

                                    bool isPortfolio = app.GetProperty("identifier").GetString() == "portfolio";

                                    TelemetryHelper.SetTracingProcess($"app.install.{appName.ToLower()}.start",
                                        appId, appName, isPortfolio);

                                    Debug.Log(httpRequestNode._appstoreApiUrl + " " + appId + " " + appName + " installing container. \n");
                                    // The splash screen is told Installing before the request, so
                                    // it shows progress while the request awaits.
                                    appInstallationStates = AppInstallationStates.Installing;
                                    gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

                                    try
                                    {
                                        JsonRpcResponse installResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_install", installAppPayload);
                                        
                                        Debug.Log($"app_install: {JsonSerializer.Serialize(installResponse)} \n");

                                        // A null response or null Result leaves this null: no
                                        // counter changes, no success or failed event is traced,
                                        // and the state stays Installing.
                                        JsonElement? resultElement = installResponse?.Result?.Data;

                                        if (resultElement.HasValue)
                                        {
                                            var element = resultElement.Value;

                                            // A missing "status" throws KeyNotFoundException,
                                            // which the catch below records against this app.
                                            var status = element.GetProperty("status").GetString();

                                            // Only the exact string "installed" counts; any other
                                            // status is traced as failed and the state is left at
                                            // Installing.
                                            if (status == "installed")
                                            {
                                                installedApps++;
                                                Debug.Log("App installed successfully.");
                                                appInstallationStates = AppInstallationStates.Installed;
                                                gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

                                                TelemetryHelper.SetTracingProcess($"app.install.{appName.ToLower()}.success",
                                                appId, appName, isPortfolio, ("status", status));
                                            }
                                            else
                                            {
                                                TelemetryHelper.SetTracingProcess($"app.install.{appName.ToLower()}.failed",
                                                appId, appName, isPortfolio, ("status", status));
                                            }
                                        }
                                    }
                                    catch (System.Exception appEx)
                                    {
                                        // Tagged as non-fatal with the app's id and name; the loop
                                        // goes on to the next app.
                                        TelemetryHelper.SetCatchExceptionTag(activity, appEx, "app.install.individual", false,
                                            ("app.id", appId), ("app.name", appName));

                                        Debug.LogError($"Failed to install app {appName} ({appId}): {appEx.Message}");
                                    }
                                }
                                else
                                {
                                    skippedApps++;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // totalApps has already been incremented, so the reported index is
                        // 1-based: a failure on the first app logs index 1.
                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.processing", false,
                            ("app.index", totalApps));
                        Debug.LogError($"Failed to process app at index {totalApps}: {ex.Message}");
                    }
                }

                Debug.Log("Total apps: " + totalApps);

                TelemetryHelper.SetAppsStatusSummary(activity, "installed", totalApps, containerApps, installedApps, skippedApps);
            }

            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);

            Telemetry.TracingUtility.AddEvent("application.install_apps.completed");
        }
        catch (System.Exception ex)
        {
            // Any exception escaping the loop marks installation Failed on the splash screen and
            // is rethrown to the install catch in ExecuteGetHttpPublishedAppsAsync.
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.installation", true);

            appInstallationStates = AppInstallationStates.Failed;
            gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

            Debug.LogError("Error app_install: Maximum retries reached and unable to connect to the server. Click Restart to try again. \n " + ex.Message + " \n");

            throw;
        }
    }

    /// <summary>
    /// Same walk as the install pass, with different filters. portfolioId is taken from any app
    /// that has a container setting, and an app is updated only when container is true and its name
    /// contains "Portfolio". Every other app with a container setting counts as skipped. After the
    /// loop it reloads the workspaces, and that reload leads into the app start.
    /// </summary>
    private async Task ExecuteUpdateAppAsync(JsonElement response, System.Diagnostics.Activity activity)
    {
        try
        {
            // Stores the same response again, so ExecuteStartAppAsync sees it even if the install
            // pass never ran its assignment.
            this.jsonPublishedApps = response;

            Debug.Log("getting a container app...\n");
            Telemetry.TracingUtility.AddEvent("app.update.start");
            
            if (response.TryGetProperty("apps", out JsonElement apps))
            {
                int totalApps = 0;
                int containerApps = 0;
                int updatedApps = 0;
                int skippedApps = 0;

                foreach (JsonElement app in apps.EnumerateArray())
                {
                    try
                    {
                        totalApps++;

                        if (app.TryGetProperty("app_config", out JsonElement appConfig) && appConfig.TryGetProperty("container", out JsonElement containerValue))
                        {
                            string appId = app.GetProperty("id").GetString();
                            string appName = app.GetProperty("name").GetString();

                            // Set before the name and container filter, so a non-Portfolio app
                            // with identifier "portfolio" still sets it.
                            if (app.GetProperty("identifier").GetString() == "portfolio")
                            {
                                portfolioId = appId;
                            }

                            // GetBoolean runs first, so a non-boolean container value throws even
                            // for apps whose names lack "Portfolio".
                            if (containerValue.GetBoolean() && appName.Contains("Portfolio"))
                            {
                                containerApps++;
                                currentApp = appName;

                                var updateAppPayload = new UpdateAppPayload
                                {
                                    App = new UpdateApp { Id = appId }
                                };

                                bool isPortfolio = app.GetProperty("identifier").GetString() == "portfolio";

                                TelemetryHelper.SetTracingProcess($"app.update.{appName.ToLower()}.start",
                                    appId, appName, isPortfolio);
                                
                                Debug.Log($"{appId} {appName} updating container. \n");
                                appInstallationStates = AppInstallationStates.Updating;
                                gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

                                try
                                {
                                    // Unlike the install pass, there are no null checks here: a
                                    // null response or Result throws NullReferenceException, which
                                    // the catch below records as an update failure.
                                    JsonRpcResponse updateResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_update", updateAppPayload);
                                    JsonElement resultElement = updateResponse.Result.Data;

                                    var status = resultElement.GetProperty("status").GetString();

                                    // Only "updated" counts; any other status is traced as failed
                                    // and the state stays at Updating.
                                    if (status == "updated")
                                    {
                                        updatedApps++;
                                        Debug.Log("App updated successfully.");
                                        appInstallationStates = AppInstallationStates.Updated;
                                        gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

                                        TelemetryHelper.SetTracingProcess($"app.update.{appName.ToLower()}.success",
                                            appId, appName, isPortfolio, ("status", status));
                                    }
                                    else
                                    {
                                        TelemetryHelper.SetTracingProcess($"app.update.{appName.ToLower()}.failed",
                                            appId, appName, isPortfolio, ("status", status));
                                    }
                                }
                                catch (System.Exception appEx)
                                {
                                    TelemetryHelper.SetCatchExceptionTag(activity, appEx, "app.update.individual", false,
                                        ("app.id", appId), ("app.name", appName));
                                    
                                    Debug.LogError($"Failed to update app {appName} ({appId}): {appEx.Message}");
                                }
                            }
                            else
                            {
                                skippedApps++;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Same 1-based index as in the install pass, recorded under a different
                        // tag key.
                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.processing", false,
                            ("total_apps", totalApps));
                        Debug.LogError($"Failed to process app at index {totalApps}: {ex.Message}");
                    }
                }

                TelemetryHelper.SetAppsStatusSummary(activity, "updated", totalApps, containerApps, updatedApps, skippedApps);

                try
                {
                    Telemetry.TracingUtility.AddEvent("workspace.reload.start");
                    
                    // Runs before the workspaces are fetched. Passing true to GetAllWorkspace
                    // makes ExecuteGetAllWorkspaceAsync go on to start the apps. This whole reload
                    // runs only when "apps" exists.
                    gameManager.persistencyManager.loadWindowController.LoadWorkspacesWithApps();
                    await TelemetryHelper.GetAllWorkspace(ExecuteGetAllWorkspaceAsync, true);
                }
                catch (System.Exception ex)
                {
                    // A reload or start failure is swallowed here as non-fatal, and the update
                    // pass is still marked Ok.
                    TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.reload", false);
                    Debug.LogError($"Failed to reload workspace: {ex.Message}");
                }

                activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);

                Telemetry.TracingUtility.AddEvent("application.update_apps.completed");
            }
        }
        catch (System.Exception ex)
        {
            // Same failure handling as the install pass, except the message is logged as a
            // warning.
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.update", true);

            appInstallationStates = AppInstallationStates.Failed;
            gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

            Debug.LogWarning("Error app_update: Maximum retries reached and unable to connect to the server. Click Restart to try again. \n " + ex.Message + " \n");

            throw;
        }
    }

    /// <summary>
    /// Fetches the workspaces, parses them and sorts them; when isInitHttp is true it then starts
    /// the apps. Every failure on this path, including a failed app start, is tagged fatal and
    /// rethrown.
    /// </summary>
    public async Task ExecuteGetAllWorkspaceAsync(bool isInitHttp, System.Diagnostics.Activity activity)
    {
        try
        {
            Telemetry.TracingUtility.AddEvent("workspace.fetch.start",
                new() { ["init_http"] = isInitHttp });
            
            // The request carries an empty GetWorkspace object.
            var getWorkspacePayload = new GetWorkspacePayload
            {
                Workspace = new GetWorkspace()
            };

            JsonRpcResponse getWorkspaceResponse;
            try
            {
                getWorkspaceResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_get_workspaces", getWorkspacePayload);
            }
            catch (System.Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.fetch", true,
                    ("init_http", isInitHttp));
                Debug.LogError("Failed to fetch workspaces: " + ex.Message);
                throw;
            }

            activity?.SetTag("response.has_data", getWorkspaceResponse.Result?.Data != null);

            try
            {
                this.workspaces = Workspace.GetWorkspaces(getWorkspaceResponse.Result.Data);
                // Guid.Parse throws for a null or non-Guid Id, which is reported as a parsing
                // failure. The Guid order decides which workspace lands at index 0 and so receives
                // the started apps.
                this.workspaces = this.workspaces.OrderBy(w => System.Guid.Parse(w.Id)).ToList();
            }
            catch (System.Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.parsing", true,
                    ("response.has_data", getWorkspaceResponse.Result?.Data != null));
                Debug.LogError("Failed to parse workspaces: " + ex.Message);
                throw;
            }

            activity?.SetTag("workspace.count", this.workspaces.Count);

            Telemetry.TracingUtility.AddEvent("workspace.parsed",
                new() {
                    ["workspace.count"] = this.workspaces.Count,
                    ["sorted"] = true
                });

            // Logs the full raw response, not the sorted list.
            Debug.Log(JsonSerializer.Serialize(getWorkspaceResponse) + "\n");

            if (isInitHttp)
            {
                activity?.SetTag("next_step", "start_app");

                try
                {
                    // Reached only on the update path, which passes true; other callers can pass
                    // false to refresh the list without starting apps.
                    await TelemetryHelper.StartApp(ExecuteStartAppAsync, true);
                }
                catch (System.Exception ex)
                {
                    TelemetryHelper.SetCatchExceptionTag(activity, ex, "start_app", true);
                    Debug.LogError("Failed to start app: " + ex.Message);
                    throw;
                }
            }

            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);

            Telemetry.TracingUtility.AddEvent("workspace.get_all.completed",
                new() {
                    ["workspace.count"] = this.workspaces.Count,
                    ["started_app"] = isInitHttp
                });
        }
        catch (System.Exception ex)
        {
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.get_all", true,
                ("init_http", isInitHttp));
            Debug.LogError("ExecuteGetAllWorkspaceAsync failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Picks the first workspace and walks the stored published apps. Each app with a container
    /// setting has its fields read and its container and visible flags counted. For names
    /// containing "Portfolio" it sends app_start with the app and workspace ids, then registers
    /// buttons only if that request did not throw.
    /// </summary>
    public async Task ExecuteStartAppAsync(bool isInitialize, System.Diagnostics.Activity activity)
    {
        try
        {
            // The id starts empty and is tested at once, so the first workspace is always chosen.
            // An empty list throws ArgumentOutOfRangeException, which the outer catch rethrows.
            string selectedWorkspaceId = "";
            if (selectedWorkspaceId == "")
            {
                selectedWorkspaceId = this.workspaces[0].Id;
            }

            activity?.SetTag("workspace.id", selectedWorkspaceId);
            Telemetry.TracingUtility.AddEvent("app.start.workspace_selected",
                new() { ["workspace.id"] = selectedWorkspaceId });

            // Depends on jsonPublishedApps having been stored by the install or update pass.
            if (this.jsonPublishedApps.TryGetProperty("apps", out JsonElement apps))
            {
                int totalApps = 0;
                int containerApps = 0;
                int startedApps = 0;

                foreach (JsonElement app in apps.EnumerateArray())
                {
                    try
                    {
                        totalApps++;

                        if (app.TryGetProperty("app_config", out JsonElement appConfig) &&
                                appConfig.TryGetProperty("container", out JsonElement containerValue))
                        {
                            string appName = app.GetProperty("name").GetString();
                            string appId = app.GetProperty("id").GetString();
                            // "title", "type", "visible" and "icon" are required, while "url" is
                            // optional and defaults to "". A missing required field throws, and
                            // the per-app catch skips the app, so even a Portfolio app is then not
                            // started.
                            string title = appConfig.GetProperty("title").GetString();
                            string type = appConfig.GetProperty("type").GetString();
                            string url = "";
                            bool container = containerValue.GetBoolean();
                            if (appConfig.TryGetProperty("url", out JsonElement urlValue))
                            {
                                url = urlValue.GetString();
                            }
                            bool visible = appConfig.GetProperty("visible").GetBoolean();
                            string icon = app.GetProperty("icon").GetString();

                            if (container)
                            {
                                containerApps++;
                            }

                            // Counts visible apps regardless of whether a start request is sent or
                            // succeeds.
                            if (visible)
                            {
                                startedApps++;
                            }

                            // Unlike the install and update passes, this filter ignores the
                            // container value. A "Portfolio" app with container false is still
                            // started.
                            if (appName.Contains("Portfolio"))
                            {
                                currentApp = appName;

                                var startAppPayload = new StartAppPayload
                                {
                                    App = new StartApp
                                    {
                                        Id = appId,
                                        WorkspaceId = selectedWorkspaceId
                                    }
                                };

                                TelemetryHelper.SetStartAppEvent(appId, appName, title, type, container, visible);
                                
                                try
                                {
                                    JsonRpcResponse startResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_start", startAppPayload);

                                    Debug.Log("startappresp " + JsonSerializer.Serialize(startResponse) + "\n");
                                }
                                catch (System.Exception ex)
                                {
                                    TelemetryHelper.SetCatchExceptionTag(activity, ex, $"app.start.{appName.ToLower()}", false,
                                        ("app.id", appId), ("app.name", appName));
                                    Debug.LogError($"Failed to start app {appName} ({appId}): {ex.Message}");
                                    // Skips SetButtons, so an app whose start request failed gets
                                    // no buttons.
                                    continue;
                                }

                                // url may be "" when app_config has no "url" property.
                                gameManager.containerAppsController.SetButtons(appId, appName, url);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.processing", false,
                            ("app.count", totalApps));
                        // Same 1-based index as in the other passes.
                        Debug.LogError($"Failed to process app at index {totalApps}: {ex.Message}");
                    }
                }

                TelemetryHelper.SetStartAppSummary(activity, totalApps, containerApps, startedApps, isInitialize);
            }

            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);

            Telemetry.TracingUtility.AddEvent("application.start_app.completed",
                new() {
                    ["workspace.id"] = selectedWorkspaceId,
                    ["initialize"] = isInitialize
                });
        }
        catch (System.Exception ex)
        {
            // Rethrown to ExecuteGetAllWorkspaceAsync, which tags the failure as start_app and
            // rethrows it again.
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "application.start_app", true,
                ("initialize", isInitialize));
            Debug.LogError("ExecuteStartAppAsync failed: " + ex.Message);
            throw;
        }
    }
}
