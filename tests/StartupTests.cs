/*
 * Starts the scene against the backend fixture and checks what startup produces. That covers
 * splash states and text, app buttons built from the published apps, the main workspace and
 * portfolio id, traced spans, and the websocket client's reconnect loop. Several tests pass Start
 * a callback that samples splash values into sets. The repeated samples then collapse, so neither
 * their count nor their order matters.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StartupTests : SceneTest
{
    public StartupTests(BackendFixture backend) : base(backend) { }

    [Fact]
    public void Startup_installs_updates_and_starts_the_portfolio_apps_then_hides_the_splash()
    {
        var states = new HashSet<AppInstallationStates>();
        Start(() => states.Add(scene.gameManager.splashScreenController.appInstallationStates));

        // Superset only requires these three states to appear in some sample; other states may be
        // seen as well.
        Assert.Superset(new HashSet<AppInstallationStates> { AppInstallationStates.Installing, AppInstallationStates.Updating, AppInstallationStates.Updated }, states);
        var buttons = scene.gameManager.containerAppsController.buttons.ToDictionary(b => b.name);
        Assert.Equal(("c4d5e6f7-0819-4a2b-9c3d-4e5f6a7b8c33", "http://localhost:4004"), (buttons["Portfolio"].appId, buttons["Portfolio"].url));
        Assert.Equal(("Portfolio Tracker", "http://localhost:4010"), (buttons["Tracker"].appName, buttons["Tracker"].url));
        Assert.Single(scene.initHttp.workspaces, w => w.Name == "Main");
        Assert.Equal(PortfolioId, scene.initHttp.portfolioId);
    }

    [Fact]
    public void Download_progress_notices_show_on_the_splash()
    {
        var seen = new HashSet<string>();
        // A progress notice with percentage and app name but no version field, used to check how
        // the splash handles a missing version.
        var noVersion = System.Text.Json.JsonSerializer.Deserialize<JsonRpcWebsocketResponse>(
            "{\"method\":\"download_progress\",\"params\":{\"subscription\":1,\"result\":{\"status\":\"InProgress\",\"percentage\":40,\"app_name\":\"Portfolio\"}}}");
        Start(() =>
        {
            // Injected only while seen is still empty, so it reaches the websocket client's
            // handler once, on the first sample.
            if (seen.Count == 0) scene.initHttp._webSocketClient.HandleDownloadProgress(noVersion);
            seen.Add($"{scene.gameManager.splashScreenController.loadingText.text}|{scene.gameManager.splashScreenController.versionText.text}|{scene.gameManager.splashScreenController.percentageText.text}");
        });

        // The backreference \1 requires the version's last number to equal the percentage, so
        // "Version 1.0.40|40%" matches but "Version 1.0.40|41%" does not.
        Assert.Contains(seen, s => System.Text.RegularExpressions.Regex.IsMatch(s, @"^Installing Portfolio\.\.\.\|Version 1\.0\.(\d+)\|\1%$"));
        Assert.Contains(seen, s => s.EndsWith("|Version 1.0.100|100%"));
        // The injected notice shows an empty version text between the two separators and its 40%.
        Assert.Contains(seen, s => s.EndsWith("||40%"));
    }

    [Fact]
    public void Startup_steps_are_traced_as_spans_with_tags_and_events()
    {
        var spans = new List<Activity>();
        using var listener = RecordSpans(spans);

        Start();
        // The root span may not be recorded yet when Start returns, so this waits until it
        // appears.
        Run(() => spans.Any(s => s.OperationName == "application.initialization"));

        var root = spans.Single(s => s.OperationName == "application.initialization");
        Assert.Equal("oa-app", root.GetTagItem("service.name"));
        Assert.Equal(ActivityStatusCode.Ok, root.Status);
        Assert.Contains(root.Events, e => e.Name == "websocket.subscription.start");
        var install = spans.Single(s => s.OperationName == "application.install_apps");
        // A shared TraceId places the install span inside the initialization trace.
        Assert.Equal(root.TraceId, install.TraceId);
        Assert.Contains(install.Events, e => e.Name == "app.install.portfolio.success");
        Assert.Equal(2, spans.Single(s => s.OperationName == "application.update_apps").GetTagItem("apps.container"));
        Assert.Contains(spans, s => s.OperationName == "application.start_app" && s.Events.Any(e => e.Name == "app.start.portfolio"));
    }

    [Fact]
    public void A_published_app_that_is_not_a_container_is_skipped()
    {
        var spans = new List<Activity>();
        using var listener = RecordSpans(spans);

        Start();

        var install = spans.Single(s => s.OperationName == "application.install_apps");
        // Three apps are published but only two are containers, and both of those install; the
        // third counts toward the total but gets no install and no button.
        Assert.Equal((3, 2, 2), ((int)install.GetTagItem("apps.total"), (int)install.GetTagItem("apps.container"), (int)install.GetTagItem("apps.installed")));
        Assert.DoesNotContain(scene.gameManager.containerAppsController.buttons, b => b.appName == "Notes");
    }

    [Fact]
    public void An_install_that_does_not_answer_installed_does_not_count()
    {
        // The server answers install requests with "failed"; the finally restores "installed" even
        // if Start throws, so later tests on the shared fixture see the normal answer.
        backend.Server.InstallStatus = "failed";
        var states = new HashSet<AppInstallationStates>();
        try
        {
            Start(() => states.Add(scene.gameManager.splashScreenController.appInstallationStates));
        }
        finally
        {
            backend.Server.InstallStatus = "installed";
        }

        Assert.DoesNotContain(AppInstallationStates.Installed, states);
        // The Portfolio button still gets its URL even though the install never reported
        // installed.
        Assert.Equal("http://localhost:4004", scene.gameManager.containerAppsController.buttons.Single(b => b.name == "Portfolio").url);
    }

    [Fact]
    public void The_websocket_client_retries_until_the_backend_is_up_and_stops_when_disconnected()
    {
        Engine.Install();
        var client = new GameObject("WebSocket").AddComponent<WebSocketClient>();
        // The server is stopped first, so the connection attempt cannot succeed and must keep
        // retrying.
        Task.Run(backend.Server.StopAsync).Wait();
        var connect = client.ConnectAsync(BackendServer.ConfiguredUris().ws.ToString());
        Frames(1.5f);
        Assert.False(connect.IsCompleted);
        // Disconnect ends the retry loop, and the pending task must finish successfully, not
        // fault.
        client.Disconnect();
        Run(() => connect.IsCompleted, 5);
        Assert.True(connect.IsCompletedSuccessfully);

        connect = client.ConnectAsync(BackendServer.ConfiguredUris().ws.ToString());
        Frames(1.5f);
        Assert.False(connect.IsCompleted);

        // A fresh server replaces the stopped one, and the retrying connect must then complete
        // within 10 seconds.
        backend.Server = new BackendServer();
        Task.Run(backend.Server.StartAsync).Wait();
        Run(() => connect.IsCompleted, 10);
        Assert.True(connect.IsCompletedSuccessfully);
        Frames(0.5f);
        client.Disconnect();
        Frames(2);
        // Reads the private _client field through reflection; null after Disconnect shows the
        // client let go of its connection.
        Assert.Null(typeof(WebSocketClient).GetField("_client", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(client));
    }
}
