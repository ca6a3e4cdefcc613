/*
 * Static helpers that put error details, app-event data and summary counts onto tracing activities
 * and events. They also wrap workspace, app and published-app operations as named traced
 * operations. Each wrapper passes TracingUtility an operation name, a lambda that forwards the
 * activity it receives to the caller's delegate, and a fixed set of attributes. Every activity
 * call is null-conditional, so a null activity skips the tags while the event is still added.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using Telemetry;


public class TelemetryHelper
{
    /// <summary>
    /// Starts with the exception type name and message. Extras with a null or empty key are
    /// dropped, and later ones overwrite earlier ones, including the two error keys.
    /// </summary>
    private Dictionary<string, object> GetCatchDictionary(System.Exception ex, params (string Key, object Value)[] extras)
    {
        var tags = new Dictionary<string, object>
        {
            ["error.type"] = ex.GetType().Name,
            ["error.message"] = ex.Message
        };

        foreach (var (key, value) in extras)
        {
            if (!string.IsNullOrEmpty(key))
                tags[key] = value;
        }

        return tags;
    }

    /// <summary>
    /// Status is set to Error only when hasSetStatus is true; the tags and a "&lt;title&gt;.error"
    /// event are added either way. For example, title "install" gives tag "install.failed" and
    /// event "install.error".
    /// </summary>
    public static void SetCatchExceptionTag(Activity activity, System.Exception ex, string title, bool hasSetStatus = true, params (string Key, object Value)[] extras)
    {
        if (hasSetStatus)
            activity?.SetStatus(ActivityStatusCode.Error, ex.Message);

        activity?.SetTag("error.type", ex.GetType().Name);
        activity?.SetTag("error.message", ex.Message);
        activity?.SetTag($"{title}.failed", true);

        // GetCatchDictionary is an instance method, so a throwaway instance is created to call it.
        Telemetry.TracingUtility.AddEvent($"{title}.error", new TelemetryHelper().GetCatchDictionary(ex, extras));
    }

    /// <summary>
    /// The three app keys are written first, so an extra with the same key replaces them; a null
    /// title becomes an empty event name.
    /// </summary>
    public static void SetTracingProcess(string title, string appId, string appName, bool isPortfolio, params (string Key, object Value)[] extras)
    {
        var eventData = new Dictionary<string, object>
        {
            ["app.id"] = appId,
            ["app.name"] = appName,
            ["app.is_portfolio"] = isPortfolio,
        };

        foreach (var (key, value) in extras)
        {
            if (!string.IsNullOrEmpty(key))
                eventData[key] = value;
        }

        Telemetry.TracingUtility.AddEvent(
            title ?? "",
            eventData
        );
    }

    /// <summary>
    /// The status string picks both a key and the event name. "installed" gives tag apps.installed
    /// and event app.installation.summary, while any other value, say "updated", gives apps.updated
    /// and app.update.summary. installedApps is reported under that status key in both places.
    /// </summary>
    public static void SetAppsStatusSummary(Activity activity, string status, int totalApps, int containerApps, int installedApps, int skippedApps)
    {
        activity?.SetTag("apps.total", totalApps);
        activity?.SetTag("apps.container", containerApps);
        activity?.SetTag($"apps.{status}", installedApps);
        activity?.SetTag("apps.skipped", skippedApps);

        var eventName = status == "installed" ? "installation" : "update";

        Telemetry.TracingUtility.AddEvent(
            $"app.{eventName}.summary",
            new Dictionary<string, object>
            {
                ["apps.total"] = totalApps,
                ["apps.container"] = containerApps,
                [$"apps.{status}"] = installedApps,
                ["apps.skipped"] = skippedApps
            }
        );
    }

    /// <summary>
    /// The tag keys carry a _count suffix while the event keys do not; only the event records
    /// isInitialize.
    /// </summary>
    public static void SetStartAppSummary(Activity activity, int appCount, int containerAppCount, int visibleAppCount, bool isInitialize)
    {
        activity?.SetTag("apps.total_count", appCount);
        activity?.SetTag("apps.container_count", containerAppCount);
        activity?.SetTag("apps.visible_count", visibleAppCount);

        Telemetry.TracingUtility.AddEvent(
            "app.start.summary",
            new Dictionary<string, object>
            {
                ["apps.total"] = appCount,
                ["apps.container"] = containerAppCount,
                ["apps.visible"] = visibleAppCount,
                ["initialize"] = isInitialize,
            }
        );
    }

    /// <summary>
    /// The event name uses the lower-cased app name, so "Notes" gives "app.start.notes"; a null
    /// appName throws before any event is added.
    /// </summary>
    public static void SetStartAppEvent(string appId, string appName, string title, string type, bool isContainer, bool isVisible)
    {

        Telemetry.TracingUtility.AddEvent(
            $"app.start.{appName.ToLower()}",
            new Dictionary<string, object>
            {
                ["app.id"] = appId,
                ["app.name"] = appName,
                ["app.title"] = title,
                ["app.type"] = type,
                ["app.is_container"] = isContainer,
                ["app.is_visible"] = isVisible,
            }
        );
    }

    public static async Task GetHttpPublishedApps(System.Func<Activity, Task> ExecuteGetHttpPublishedAppsAsync)
    {
        await Telemetry.TracingUtility.TraceOperationAsync(
            "http.published_apps.fetch",
            async (activity) => { await ExecuteGetHttpPublishedAppsAsync(activity); },
            new Dictionary<string, object>
            {
                {"operation.type", "published_apps_fetch"},
                {"service.name", "appstore-service"},
            }
        );
    }

    public static async Task InstallApp(JsonElement response, System.Func<JsonElement, Activity, Task> ExecuteInstallAppAsync)
    {
        await Telemetry.TracingUtility.TraceOperationAsync(
            "application.install_apps",
            async (activity) => { await ExecuteInstallAppAsync(response, activity); },
            new Dictionary<string, object>
            {
                { "operation.type", "app_installation" },
                { "service.name", "app-service"},
            }
        );
    }

    public static async Task UpdateApp(JsonElement response, System.Func<JsonElement, Activity, Task> ExecuteUpdateAppAsync)
    {
        await Telemetry.TracingUtility.TraceOperationAsync(
            "application.update_apps",
            async (activity) => { await ExecuteUpdateAppAsync(response, activity); },
            new Dictionary<string, object>
            {
                { "operation.type", "app_update" },
                { "service.name", "app-service" }
            }
        );
    }

    /// <summary>
    /// isInitHttp is both passed to the delegate and recorded as the init_http attribute; it
    /// defaults to true.
    /// </summary>
    public static async Task GetAllWorkspace(System.Func<bool, Activity, Task> ExecuteGetAllWorkspaceAsync, bool isInitHttp = true)
    {

        await Telemetry.TracingUtility.TraceOperationAsync(
            "workspace.get_all",
            async (activity) => { await ExecuteGetAllWorkspaceAsync(isInitHttp, activity); },
            new Dictionary<string, object> 
            { 
                { "operation.type", "workspace_fetch" },
                { "init_http", isInitHttp },
                { "service.name", "workspace-service"}
            }
        );
    }

    /// <summary>
    /// isInitialize is forwarded and recorded the same way, and also defaults to true.
    /// </summary>
    public static async Task StartApp(System.Func<bool, Activity, Task> ExecuteStartAppAsync, bool isInitialize = true)
    {
        await Telemetry.TracingUtility.TraceOperationAsync(
            "application.start_app",
            async (activity) => { await ExecuteStartAppAsync(isInitialize, activity); },
            new Dictionary<string, object>
            {
                { "operation.type", "app_startup" },
                { "initialize" , isInitialize},
                { "service.name", "app-service" }
            }
        );
    }

}
