using System.Linq;
using TrackpadPlugin;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class InputTests : SceneTest
{
    public InputTests(BackendFixture backend) : base(backend) { }

    WindowEntity window;
    GameManager gm => scene.gameManager;

    /// <summary>
    /// Recomputed on each call because the window moves between clicks in these tests.
    /// </summary>
    Vector2 HeaderPoint() => gm.cameraController.mainCamera.WorldToScreenPoint(window.headerEntity.transform.position);

    /// <summary>
    /// Each press or release is followed by one step, so the input rules see them in separate
    /// updates.
    /// </summary>
    void Press(bool down)
    {
        Mouse.current.leftButton.Set(down);
        Step();
    }

    void Click(Vector2 at)
    {
        Mouse.current.position.Set(at);
        Press(true);
        Press(false);
    }

    /// <summary>
    /// Presses escape and lets a second of frames pass so the deselect and save can run.
    /// </summary>
    void Key()
    {
        Keyboard.current.escapeKey.Set(true);
        Frames(1);
    }

    /// <summary>
    /// Single() throws unless the tracker has exactly one saved entry, so callers rely on one open
    /// tracker window.
    /// </summary>
    Vector3 SavedPosition()
    {
        var p = Saved(TrackerId).Single()["props"]["position"];
        return new Vector3((float)p[0], (float)p[1], (float)p[2]);
    }

    void OpenTracker()
    {
        Start();
        window = Open("Tracker", TrackerId);
    }

    [Fact]
    public void The_mouse_selects_drags_moves_in_depth_and_deselects_a_window()
    {
        OpenTracker();
        Click(HeaderPoint());
        Assert.Equal("#EBEBEB", "#" + ColorUtility.ToHtmlStringRGB(window.headerEntity.headerImage.color));
        Assert.Equal("selected-Close", window.controlWindow.buttons[2].image.sprite.name);
        Click(new Vector2(50, 50));
        Run(() => gm.mouseWindowRules.activeWindow == null, 5);
        Assert.Equal(new Vector3(0, 0, 30), window.transform.position);
        // Waits more than half a second so the next header click is not taken as a double click.
        Frames(0.6f);
        Click(HeaderPoint());

        Frames(0.6f);
        Press(true);
        Mouse.current.position.Set(HeaderPoint() + new Vector2(150, 100));
        Frames(0.3f);
        Assert.Equal("drag", Cursor.current.name);
        // The button is released directly, not through Press. A very short engine step and then a
        // full one let the drag end before the cursor is checked.
        Mouse.current.leftButton.Set(false);
        Engine.Step(0.001f);
        Step();
        Assert.False(gm.mouseWindowRules.isDragging);
        Assert.Equal("mouse", Cursor.current.name);
        // A drag of 150 by 100 pixels lands x between 4 and 5, and the depth stays at 30.
        Assert.InRange(window.transform.position.x, 4f, 5f);
        Assert.Equal(30f, window.transform.position.z, 3);

        Click(new Vector2(50, 50));
        Run(() => gm.mouseWindowRules.activeWindow == null);
        // Deselecting saves the window, so this polls until the stored position matches within
        // 0.05.
        Run(() => Vector3.Distance(SavedPosition(), window.transform.position) < 0.05f);
        Assert.Equal("#F7F7F7", "#" + ColorUtility.ToHtmlStringRGB(window.headerEntity.headerImage.color));
        Assert.Null(gm.mouseWindowRules.activeWindow);

        // Two header clicks within half a second make a double click. The wheel then moves the
        // window in depth instead of the camera.
        Click(HeaderPoint());
        Click(HeaderPoint());
        Assert.True(gm.mouseWindowRules.isDoubleClick);
        Mouse.current.scroll.Set(new Vector2(0, 3));
        Frames(1);
        Run(() => Vector3.Distance(window.transform.position, window.targetPosition) < 0.01f);
        // A wheel of +3 brings the window from z 30 to between 20 and 25 while the camera stays at
        // the origin.
        Assert.InRange(window.transform.position.z, 20f, 25f);
        Assert.Equal(Vector3.zero, gm.cameraController.transform.position);
        Key();
        Run(() => gm.mouseWindowRules.activeWindow == null && Vector3.Distance(SavedPosition(), window.transform.position) < 0.05f);
    }

    [Fact]
    public void Clicks_more_than_half_a_second_apart_do_not_move_the_window_in_depth()
    {
        OpenTracker();
        Click(HeaderPoint());
        Frames(0.6f);
        Click(HeaderPoint());

        Assert.False(gm.mouseWindowRules.isDoubleClick);
        Mouse.current.scroll.Set(new Vector2(0, 3));
        Frames(1);
        Assert.Equal(30f, window.transform.position.z, 3);
    }

    [Fact]
    public void A_click_on_empty_space_with_nothing_selected_changes_nothing()
    {
        OpenTracker();
        var saved = Saved(TrackerId).ToJsonString();
        var workspaces = scene.initHttp.workspaces;

        Click(new Vector2(50, 50));
        Frames(1);

        // Assert.Same shows the workspace list was not replaced, so the empty click caused no
        // reload.
        Assert.Same(workspaces, scene.initHttp.workspaces);
        Assert.Equal(saved, Saved(TrackerId).ToJsonString());
    }

    [Fact]
    public void The_trackpad_selects_pans_and_pinches_a_window_and_escape_saves_it()
    {
        OpenTracker();
        // A small pan switches the camera controller into trackpad mode.
        Trackpad.Gesture(5, 0, 0);
        Frames(0.1f);
        Assert.Equal(InputState.Trackpad, gm.cameraController.inputState);

        Click(HeaderPoint());
        Click(HeaderPoint());
        Assert.True(gm.trackpadWindowRules.isDoubleTap);
        for (int i = 0; i < 3; i++)
        {
            Trackpad.Gesture(100, 50, 0);
            Step();
        }
        Frames(1);
        Assert.True(window.transform.position.x > 2f && window.transform.position.y > 1f);

        // A pinch of 1 moves the window back from about z 30 to between 35 and 41.
        Trackpad.Gesture(0, 0, 1);
        Frames(1);
        Run(() => Vector3.Distance(window.transform.position, window.targetPosition) < 0.01f);
        Assert.InRange(window.transform.position.z, 35f, 41f);
        // Spans are recorded only from here, so the one workspace.get_all expected belongs to the
        // pan and escape below, not to startup.
        var spans = new System.Collections.Generic.List<System.Diagnostics.Activity>();
        using var listener = RecordSpans(spans);
        Trackpad.Gesture(100, 0, 0);
        Step();
        Key();
        Run(() => gm.trackpadWindowRules.activeWindow == null && Idle() && Vector3.Distance(SavedPosition(), window.transform.position) < 0.05f);
        Assert.Single(spans, s => s.OperationName == "workspace.get_all");
    }

    [Fact]
    public void The_trackpad_rules_ignore_taps_in_mouse_mode()
    {
        OpenTracker();
        Assert.Equal(InputState.Mouse, gm.cameraController.inputState);

        Click(HeaderPoint());

        Assert.Null(gm.trackpadWindowRules.activeWindow);
        Assert.Same(window, gm.mouseWindowRules.activeWindow);
    }

    [Fact]
    public void A_stopped_trackpad_plugin_moves_nothing()
    {
        OpenTracker();
        Trackpad.Gesture(5, 0, 0);
        Frames(0.1f);
        Click(HeaderPoint());
        Click(HeaderPoint());
        // The plugin stop runs as a coroutine with no delay, and one step lets it take effect.
        gm.StartCoroutine(gm.trackpadUtilities.SetTrackpadPluginRunningState(false, 0f));
        Step();

        Trackpad.Gesture(100, 50, 1);
        Frames(1);

        // The window keeps its opening place and the zoom stays 0 although a pan and a pinch were
        // sent.
        Assert.Equal(new Vector3(0, 0, 30), window.transform.position);
        Assert.Equal(0f, gm.trackpadUtilities.zoom);
    }

    [Fact]
    public void The_wheel_zooms_the_camera_while_no_window_is_held()
    {
        OpenTracker();
        // With no window held, the wheel moves the camera from z 0 to between 3 and 8, and -3
        // brings it back near 0.
        Mouse.current.scroll.Set(new Vector2(0, 3));
        Frames(1);
        Assert.InRange(gm.cameraController.transform.position.z, 3f, 8f);
        Assert.Equal(ZoomState.ZoomIn, gm.cameraController.zoomState);

        Mouse.current.scroll.Set(new Vector2(0, -3));
        Frames(1);
        Assert.InRange(gm.cameraController.transform.position.z, -0.5f, 0.5f);
        Assert.Equal(ZoomState.ZoomOut, gm.cameraController.zoomState);
        Assert.Equal(30f, window.transform.position.z, 3);
    }
}
