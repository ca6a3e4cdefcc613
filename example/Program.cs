// The start of OA-App: loads the scene, runs the player loop at about 60 frames a second and takes
// the user's input as one command a line on standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using TrackpadPlugin;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Vuplex.WebView;

public static class Program
{
    /// <summary>
    /// Invariant culture makes "0.5" parse with a dot on any machine locale; F and the header-point
    /// formatting in Show both use it.
    /// </summary>
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// A reader thread fills a queue from standard input. The main loop takes at most one command
    /// per frame, unless a wait is pending, and then steps the engine once.
    /// </summary>
    public static void Main()
    {
        // The queue is concurrent because the reader thread enqueues while the main loop dequeues.
        var commands = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so reading runs on its own background thread and never stalls
        // the frame loop.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
            // When standard input ends, "quit" is queued after the remaining lines, so every
            // earlier command still runs before the loop stops.
            commands.Enqueue("quit");
        }) { IsBackground = true }.Start();

        Engine.Install();
        var scene = Scene.Load();
        var clock = Stopwatch.StartNew();
        // last is the time of the previous engine step; waitUntil is the time before which no
        // command is taken.
        double last = 0, waitUntil = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            // While a wait is pending, commands stay queued but frames keep stepping, so scripts
            // see time pass.
            if (now >= waitUntil && commands.TryDequeue(out var command))
            {
                Console.WriteLine("> " + command);
                // Splits on whitespace, but quoted text becomes one word without its quotes: type
                // Title "My app" gives ["type", "Title", "My app"]; "" gives an empty word.
                var words = Regex.Matches(command, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
                // quit leaves the loop before the engine steps again.
                if (words.Length > 0 && words[0] == "quit") break;
                if (words.Length > 0)
                {
                    // "wait 2" delays the next command by two seconds. A missing argument, a bad
                    // number or a path that Find does not resolve throws; the error is printed
                    // after "!" and the loop goes on.
                    try { if (words[0] == "wait") waitUntil = now + F(words[1]); else Apply(scene, words); }
                    catch (Exception ex) { Console.WriteLine($"! {command}: {ex.Message}"); }
                }
            }
            // The step is capped at 0.1 s, so after a half-second stall scripts see 0.1 instead of
            // 0.5.
            Engine.Step((float)Math.Min(now - last, 0.1));
            last = now;
            // The 16 ms sleep gives roughly 60 frames a second; the frame's own work makes each
            // frame a little longer.
            Thread.Sleep(16);
        }
        Environment.Exit(0);
    }

    /// <summary>
    /// Throws FormatException for text that is not a number, which the loop reports.
    /// </summary>
    static float F(string s) => float.Parse(s, Invariant);

    /// <summary>One input command, applied before the next frame.</summary>
    public static void Apply(Scene scene, string[] w)
    {
        // Input commands only set device state; scripts read it during the next Engine.Step.
        switch (w[0])
        {
            case "mouse": Mouse.current.position.Set(new Vector2(F(w[1]), F(w[2]))); break;
            // The button stays held until an "up" command releases it.
            case "down": Mouse.current.leftButton.Set(true); break;
            case "up": Mouse.current.leftButton.Set(false); break;
            // The wheel command scrolls only vertically.
            case "wheel": Mouse.current.scroll.Set(new Vector2(0, F(w[1]))); break;
            // The guard makes "key" accept only escape; any other key falls through to the
            // unknown-command message. Escape is set pressed and is not released here.
            case "key" when w[1] == "escape": Keyboard.current.escapeKey.Set(true); break;
            // Pan sends no pinch, and pinch sends no pan.
            case "pan": Trackpad.Gesture(F(w[1]), F(w[2]), 0); break;
            case "pinch": Trackpad.Gesture(0, 0, F(w[1])); break;
            // Invokes the button's onClick directly, skipping pointer hit testing. The path is
            // resolved by Scene.Find.
            case "click": scene.Find(w[1]).GetComponent<Button>().onClick.Invoke(); break;
            case "type":
                var field = scene.Find(w[1]).GetComponent<TMP_InputField>();
                field.text = w[2];
                // Fires onEndEdit with the same text, as when a user finishes typing in the field.
                field.onEndEdit.Invoke(w[2]);
                break;
            // The path must lead to an object with a WebViewPrefab, such as a window's Webview.
            case "navigate": scene.Find(w[1]).GetComponent<WebViewPrefab>().WebView.LoadUrl(w[2]); break;
            case "show": Console.WriteLine(Show(scene)); break;
            default: Console.WriteLine($"! unknown command: {string.Join(" ", w)}"); break;
        }
    }

    /// <summary>
    /// Builds a multi-line snapshot: the splash screen (only while active), install state, app
    /// buttons, cursor, camera, portal and every window under the main workspace.
    /// </summary>
    public static string Show(Scene scene)
    {
        var gm = scene.gameManager;
        var text = new System.Text.StringBuilder();
        var splash = gm.splashScreenController;
        if (splash.gameObject.activeSelf)
            text.AppendLine($"splash: state={splash.appInstallationStates} loading=\"{splash.loadingText.text}\" version=\"{splash.versionText.text}\" percentage={splash.percentageText.text}");
        text.AppendLine($"state: {scene.initHttp.appInstallationStates}");
        foreach (var button in gm.containerAppsController.buttons)
            text.AppendLine($"button Apps/{button.name}: app={button.appName} id={button.appId} url={button.url}");
        // With no cursor texture set, the line prints "mouse".
        text.AppendLine($"cursor: {Cursor.current?.name ?? "mouse"} input={gm.cameraController.inputState}");
        text.AppendLine($"camera: position={gm.cameraController.transform.position} zoom={gm.cameraController.zoomState} workspace={gm.workspaceController.currentWorkspace.name}");
        var portalCamera = scene.portal.GetComponent<PortalEntity>().portalCamera;
        var texture = scene.portal.GetComponent<PortalEntity>().portalRenderer.materials[0].mainTexture as RenderTexture;
        // Prints "none" unless the portal material's texture is exactly the portal camera's target
        // texture.
        text.AppendLine($"portal: camera={portalCamera.transform.position} texture={(texture == portalCamera.targetTexture ? $"portal camera's {texture?.width}x{texture?.height}" : "none")}");
        foreach (var w in scene.Windows())
        {
            // The header centre in screen pixels of the main camera, printed rounded to whole
            // numbers.
            var header = gm.cameraController.mainCamera.WorldToScreenPoint(w.headerEntity.transform.position);
            // If every control button is inactive, or there are none, buttons prints "hidden";
            // otherwise it prints the control state and each sprite name.
            var buttons = w.controlWindow.controlWindowUi.buttons;
            text.AppendLine($"window {w.transform.parent.name}/{w.name}: position={w.transform.position} scale={w.transform.localScale} " +
                $"url={w.webviewController.webViewPrefab.WebView?.Url} size={w.webviewController.webViewPrefab.WebView?.Size} " +
                $"header=#{ColorUtility.ToHtmlStringRGB(w.headerEntity.headerImage.color)} " +
                $"buttons={(buttons.All(b => !b.gameObject.activeSelf) ? "hidden" : w.controlWindow.controlWindowUi.controlWindowState + ":" + string.Join(",", buttons.Select(b => b.image.sprite.name)))} " +
                $"headerPoint=({header.x.ToString("F0", Invariant)}, {header.y.ToString("F0", Invariant)})" +
                (w.isActionWindow ? $" action of {w.parentPortfolio?.name} ws={w.websocketId}" : "") +
                (w.isPortfolio ? $" portfolio ws={w.websocketId} actions={w.actionWindows.Count}" : "") +
                (gm.activeWindow == w ? " active" : ""));
        }
        // TrimEnd drops the newline that the last AppendLine adds.
        return text.ToString().TrimEnd();
    }
}
