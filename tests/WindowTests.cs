/*
 * Exercises app windows from opening to closing against the backend. It checks placement and
 * persisted settings when a window opens, restore at startup, and replace-by-id saving. It also
 * covers control-button hover, full screen and close, saves after a rename or a navigation, and
 * backend notices that open and close action windows. Saves go out through a queue, so tests wait
 * with Run until the saved entries or the idle state settle. Only then do they read the backend's
 * stored entries back.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class WindowTests : SceneTest
{
    public WindowTests(BackendFixture backend) : base(backend) { }

    /// <summary>
    /// Parses the JSON text and sends it as the body of a portfolio_notify call, which is how these
    /// tests deliver notices to a portfolio window.
    /// </summary>
    static void Notify(string json) => Rpc("portfolio_notify", JsonNode.Parse(json));

    /// <summary>
    /// Reads the first three elements of a JSON array as a vector, so [4,2,20] becomes (4, 2, 20).
    /// </summary>
    static Vector3 Vector(JsonNode a) => new Vector3((float)a[0], (float)a[1], (float)a[2]);

    [Fact]
    public void An_app_button_opens_its_window_in_front_of_the_camera_and_saves_it()
    {
        Start();
        var portfolio = Open("Portfolio", PortfolioId);

        // Portfolio opens at z 30 with scale 3 and its control buttons hidden, while Tracker below
        // keeps scale 1 with its buttons shown.
        Assert.Equal(new Vector3(0, 0, 30), portfolio.transform.position);
        Assert.Equal(Vector3.one * 3, portfolio.transform.localScale);
        Assert.Equal("http://localhost:4004", portfolio.webviewController.webViewPrefab.WebView.Url);
        Assert.Equal(new Vector2(1920, 1080), portfolio.webviewController.webViewPrefab.WebView.Size);
        Assert.Same(portfolio, scene.gameManager.activeWindow);
        Assert.All(portfolio.controlWindow.controlWindowUi.buttons, b => Assert.False(b.gameObject.activeSelf));
        // The single stored entry must carry the same title, URL, position and size as the live
        // window.
        var saved = Saved(PortfolioId).Single()["props"];
        Assert.Equal(("Portfolio", "http://localhost:4004"), ((string)saved["title"], (string)saved["url"]));
        Assert.Equal((new Vector3(0, 0, 30), Vector3.one * 3), (Vector(saved["position"]), Vector(saved["size"])));

        var tracker = Open("Tracker", TrackerId);
        Assert.Equal(Vector3.one, tracker.transform.localScale);
        Assert.All(tracker.controlWindow.controlWindowUi.buttons, b => Assert.True(b.gameObject.activeSelf));

        // An explicit contentResolution replaces the default 1920 by 1080; the wait requires both
        // Tracker windows to be stored.
        scene.gameManager.instantiateWindowController.InstantiateApp("w9", TrackerId, "Wide", "http://localhost:4010", contentResolution: new[] { 800, 600 });
        Run(() => Saved(TrackerId).Count == 2 && Idle());
        Assert.Equal(new Vector2(800, 600), scene.Windows().Last().webviewController.webViewPrefab.WebView.Size);
    }

    [Fact]
    public void Saved_windows_are_restored_at_their_place_but_portal_entries_are_not()
    {
        // Uses the first workspace's id so the seeded entries belong to the workspace loaded at
        // startup.
        string workspace = (string)Rpc("app_get_workspaces")["workspaces"][0]["id"];
        JsonNode Entry(string id, string title, string url) => JsonNode.Parse(
            $"{{\"id\":\"{id}\",\"props\":{{\"workspaceid\":\"{workspace}\",\"appid\":\"{TrackerId}\",\"title\":\"{title}\",\"position\":[4,2,20],\"size\":[2,1,1],\"contentresolution\":[1920,1080],\"url\":\"{url}\",\"order\":0}}}}");
        // Seeds two entries before Start; the one whose url is "Portal" must not be restored, so
        // exactly one window appears.
        Rpc("app_update_state", new JsonObject { ["app"] = new JsonObject
        {
            ["id"] = TrackerId, ["workspace_id"] = workspace,
            ["settings"] = new JsonArray(Entry("w1", "Saved", "http://localhost:4010/saved"), Entry("w2", "Door", "Portal"))
        } });
        var loading = new System.Collections.Generic.HashSet<string>();

        Start(() => loading.Add(scene.gameManager.splashScreenController.loadingText.text));

        var window = Assert.Single(scene.Windows());
        Assert.Equal(("Saved", "http://localhost:4010/saved"), (window.name, window.webviewController.webViewPrefab.WebView.Url));
        Assert.Equal((new Vector3(4, 2, 20), new Vector3(2, 1, 1)), (window.transform.position, window.transform.localScale));
        // The entry stores 1920 by 1080, yet the expected width is doubled to 3840, just as its x
        // size of 2 is double its y size of 1.
        Assert.Equal(new Vector2(3840, 1080), window.webviewController.webViewPrefab.WebView.Size);
        // The splash names each restored window while it loads.
        Assert.Contains("Initializing Window Saved...", loading);
    }

    [Fact]
    public void A_save_replaces_the_window_by_id_and_keeps_the_other_windows_of_the_app()
    {
        Start();
        var first = Open("Portfolio", PortfolioId);
        var second = Open("Portfolio", PortfolioId);

        second.transform.position = new Vector3(5, 5, 25);
        // The settings are refreshed from the moved transform before queueing, so the save carries
        // (5, 5, 25).
        second.SetWindowSettings(second, scene.initHttp.workspaces[0].Id);
        Task saving = scene.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(second);
        Run(() => saving.IsCompleted && Idle());

        var saved = Saved(PortfolioId);
        // The save replaced the entry with the second window's guid: two entries remain, the first
        // keeps (0, 0, 30), and the in-memory workspace also holds two.
        Assert.Equal(2, saved.Count);
        Assert.Equal(new Vector3(5, 5, 25), Vector(saved.Single(e => (string)e["id"] == second.windowSettings.guid)["props"]["position"]));
        Assert.Equal(new Vector3(0, 0, 30), Vector(saved.Single(e => (string)e["id"] == first.windowSettings.guid)["props"]["position"]));
        Assert.Equal(2, scene.initHttp.workspaces[0].Apps[PortfolioId].Settings.Value.GetArrayLength());

        // With deleteSettings, only the second window's entry is removed and the first one's guid
        // is all that remains.
        saving = scene.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(second, deleteSettings: true);
        Run(() => saving.IsCompleted && Idle());
        Assert.Equal(first.windowSettings.guid, (string)Saved(PortfolioId).Single()["id"]);
    }

    [Fact]
    public void Control_buttons_hover_toggle_full_screen_and_close_the_window()
    {
        Start();
        var window = Open("Tracker", TrackerId);
        var camera = scene.gameManager.cameraController.mainCamera;
        var controls = window.controlWindow;

        // Putting the pointer over the control window should switch it to Hovered and give the
        // close button its hovered sprite. Moving the pointer to a corner restores the default
        // sprite.
        Mouse.current.position.Set(camera.WorldToScreenPoint(controls.transform.position));
        Frames(0.1f);
        Assert.Equal(ControlWindowState.Hovered, controls.controlWindowUi.controlWindowState);
        Assert.Equal("hovered-Close", controls.buttons[2].image.sprite.name);
        Mouse.current.position.Set(new Vector2(10, 10));
        Frames(0.1f);
        Assert.Equal("default", controls.buttons[2].image.sprite.name);

        controls.buttons[(int)ActionButton.FullScreen].onClick.Invoke();
        Frames(0.2f);
        // Full screen moves the window to (0, -0.25, 9.3) at scale 1 and enables clicking; a
        // second click restores z 30 once the queue is idle.
        Assert.Equal((new Vector3(0, -0.25f, 9.3f), Vector3.one), (window.transform.position, window.transform.localScale));
        Assert.True(window.webviewController.webViewPrefab.ClickingEnabled);
        controls.buttons[(int)ActionButton.FullScreen].onClick.Invoke();
        Run(Idle);
        Frames(0.1f);
        Assert.Equal(new Vector3(0, 0, 30), window.transform.position);

        controls.buttons[(int)ActionButton.Close].onClick.Invoke();
        Frames(0.1f);
        // Closing destroys the window and records its title among the main workspace's closed
        // window titles.
        Assert.True(window == null);
        Assert.Contains("App 1", scene.gameManager.workspaceController.closedWindowTitles[scene.mainWorkspace]);
    }

    [Fact]
    public void Renaming_a_window_saves_its_new_title_and_the_same_title_saves_nothing()
    {
        Start();
        var window = Open("Tracker", TrackerId);
        var title = window.headerEntity.title;

        // Setting the text and then raising onEndEdit stands in for a user edit; the stored title
        // must change to the new one.
        title.text = "Renamed";
        title.onEndEdit.Invoke("Renamed");
        Run(() => (string)Saved(TrackerId)[0]["props"]["title"] == "Renamed");

        // The window is moved but the title is unchanged, so no save may happen; after a second
        // the stored position is still (0, 0, 30).
        window.transform.position = new Vector3(1, 1, 30);
        title.onEndEdit.Invoke("Renamed");
        Frames(1);
        Assert.Equal(new Vector3(0, 0, 30), Vector(Saved(TrackerId)[0]["props"]["position"]));
    }

    [Fact]
    public void A_page_that_navigates_saves_its_new_url()
    {
        Start();
        var window = Open("Tracker", TrackerId);

        // A navigation inside the page must be saved as the window's new URL.
        window.webviewController.webViewPrefab.WebView.LoadUrl("http://localhost:4010/next");

        Run(() => (string)Saved(TrackerId)[0]["props"]["url"] == "http://localhost:4010/next");
    }

    [Fact]
    public void Backend_notices_bind_open_close_action_windows_and_close_the_portfolio()
    {
        Start();
        var portfolio = Open("Portfolio", PortfolioId);
        // The URL is over 1100 characters long, which checks that a long address reaches the
        // action window intact.
        string url = "http://localhost:4004/chart?range=" + new string('a', 1100);
        string chart = "{\"action\":\"chart\",\"id\":\"p1\",\"title\":\"Chart\",\"active\":true,\"coordinates\":[2,1],\"size\":[0.5,0.5,0.5],\"content_resolution\":[800,600],\"url\":\"" + url + "\"}";

        // An id-only notice comes first and must not bind the window. Only the INIT notice sets
        // websocketId, so it ends as p1.
        Notify("{\"id\":\"p0\"}");
        Notify("{\"action\":\"INIT\",\"id\":\"p1\"}");
        Run(() => portfolio.websocketId == "p1");
        Notify(chart);
        // Waits for the action window's page URL before checking it. The window takes scale 0.5,
        // 800 by 600 content and a hidden first button. Since only one entry is stored, the action
        // window is not saved.
        Run(() => portfolio.actionWindows.Count == 1 && portfolio.actionWindows[0].webviewController.webViewPrefab.WebView?.Url != null);
        var action = portfolio.actionWindows[0];
        Assert.Equal((Vector3.one * 0.5f, new Vector2(800, 600), url), (action.transform.localScale, action.webviewController.webViewPrefab.WebView.Size, action.webviewController.webViewPrefab.WebView.Url));
        Assert.False(action.controlWindow.controlWindowUi.buttons[0].gameObject.activeSelf);
        Assert.Single(Saved(PortfolioId));

        // An inactive notice with a different title leaves the window open; the next one, with the
        // matching title, closes it.
        Notify("{\"action\":\"chart\",\"id\":\"p1\",\"title\":\"Other\",\"active\":false}");
        Frames(0.5f);
        Assert.True(action != null);
        Notify("{\"action\":\"chart\",\"id\":\"p1\",\"title\":\"Chart\",\"active\":false}");
        Run(() => action == null);

        Notify(chart);
        Run(() => portfolio.actionWindows.Count == 1 && portfolio.actionWindows[0].webviewController.webViewPrefab.WebView?.Url != null);
        action = portfolio.actionWindows[0];
        // A SEARCH notice also closes the open action window.
        Notify("{\"action\":\"SEARCH\",\"id\":\"p1\"}");
        Run(() => action == null);

        Notify(chart);
        Run(() => portfolio.actionWindows.Count == 1 && portfolio.actionWindows[0].webviewController.webViewPrefab.WebView?.Url != null);
        action = portfolio.actionWindows[0];
        // CLOSE destroys both the portfolio and its action window, and the portfolio's stored
        // entry goes away.
        Notify("{\"action\":\"CLOSE\",\"id\":\"p1\"}");
        Run(() => portfolio == null && action == null && Saved(PortfolioId).Count == 0);
    }
}
