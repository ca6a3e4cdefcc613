// The engine's part of OA-App: the scene and the window prefab that the Unity scene and the
// editor's inspector would hold, built from plain objects, with the references they wire.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

public class Scene
{
    /// <summary>
    /// Roots and key objects that Build wires, kept for Find, Show and the input commands.
    /// </summary>
    public GameObject player, gameManagerObject, initHttpObject, splash, apps, mainWorkspace, portalWorkspace, portal, windowPrefab;
    public GameManager gameManager;
    public InitHttp initHttp;

    /// <summary>
    /// Names of the app buttons built under Apps; commands address them as Apps/Portfolio.
    /// </summary>
    public static readonly string[] AppButtons = { "Portfolio", "Tracker" };

    /// <summary>Builds the scene as Unity loads it: every object first, then Awake.</summary>
    public static Scene Load()
    {
        // Engine.LoadScene runs Build before Awake, so every Awake finds the whole graph already
        // in place.
        var scene = new Scene();
        Engine.LoadScene(scene.Build);
        return scene;
    }

    /// <summary>
    /// NameToLayer resolves the layer name. SetParent with false keeps local values, so later
    /// localPosition settings are relative to the parent.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, string tag = "Untagged", string layer = "Default")
    {
        var go = new GameObject(name) { tag = tag, layer = LayerMask.NameToLayer(layer) };
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    /// <summary>
    /// A collider x by y wide and 0.1 deep, fitting the flat window parts.
    /// </summary>
    static BoxCollider Box(GameObject go, float x, float y)
    {
        var box = Add<BoxCollider>(go);
        box.size = new Vector3(x, y, 0.1f);
        return box;
    }

    /// <summary>
    /// Sprites carry only a name, which is all Show prints.
    /// </summary>
    static Sprite Blank(string name) => new Sprite { name = name };

    /// <summary>
    /// Build order matters: the camera must be the player's first child, and the workspaces and
    /// portal must exist before the prefab and the managers that point at them.
    /// </summary>
    void Build()
    {
        player = Make("Player", tag: "Player");
        Add<CameraController>(player);
        // CameraController.Awake and the instantiate setup below both take the camera as child 0.
        Add<Camera>(Make("Main Camera", player.transform, "MainCamera"));
        Add<BoxCollider>(player);
        // A kinematic rigidbody lets the player's collider raise trigger events with the
        // teleporters without physics moving it.
        Add<Rigidbody>(player).isKinematic = true;

        mainWorkspace = Make("Main", tag: "Workspace");
        Add<WorkspaceEntity>(mainWorkspace);
        portalWorkspace = Make("Portal Workspace", tag: "Workspace");
        // The portal workspace sits 2000 units above the main one.
        portalWorkspace.transform.position = new Vector3(0, 2000, 0);
        Add<WorkspaceEntity>(portalWorkspace);
        BuildPortal();

        windowPrefab = BuildWindowPrefab();

        gameManagerObject = Make("GameManager", tag: "GameManager");
        gameManager = Add<GameManager>(gameManagerObject);
        var instantiate = Add<InstantiateWindowController>(gameManagerObject);
        instantiate.mainCamera = player.transform.GetChild(0).GetComponent<Camera>();
        instantiate.mainWorkspace = mainWorkspace;
        // Slot 0 is left empty; only slot 1 holds the window prefab.
        instantiate.windows = new List<GameObject> { null, windowPrefab };
        // The private field is set by its exact name zOffeset. If the name does not match,
        // GetField returns null and SetValue throws.
        typeof(InstantiateWindowController).GetField("zOffeset", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instantiate, 10f);
        Add<WorkspaceController>(gameManagerObject);
        Add<ControlHeaderState>(gameManagerObject);
        Add<MouseWindowRules>(gameManagerObject);
        Add<TrackpadWindowRules>(gameManagerObject);
        Add<TrackpadUtilities>(gameManagerObject);
        var cursor = Add<CursorController>(gameManagerObject);
        // Index 0 must be the mouse texture, and the drag texture must sit at index 0 of
        // cursorStateImages (CursorState.drag is 0).
        cursor.cursorImages = new List<Texture2D> { new Texture2D { name = "mouse" } };
        cursor.cursorStateImages = new List<Texture2D> { new Texture2D { name = "drag" } };
        Add<WindowResizing>(gameManagerObject);
        Add<PersistencyManager>(gameManagerObject);
        Add<QueueHttpController>(gameManagerObject);
        Add<SaveWindowController>(gameManagerObject);
        Add<LoadWindowController>(gameManagerObject);

        initHttpObject = Make("InitHttp");
        initHttp = Add<InitHttp>(initHttpObject);
        initHttp.httpRequestNode = Add<HttpRequestNode>(initHttpObject);
        initHttp._webSocketClient = Add<WebSocketClient>(initHttpObject);
        // The socket client gets the GameManager directly instead of looking it up.
        initHttp._webSocketClient.gameManager = gameManager;

        splash = Make("SplashScreen");
        var splashController = Add<SplashScreenController>(splash);
        var bar = Make("ProgressBar", splash.transform);
        splashController.progressBar = Add<ProgressBar>(bar);
        splashController.progressBar.slider = Add<Slider>(bar);
        // The slider runs 0 to 100, matching a percentage.
        splashController.progressBar.slider.maxValue = 100;
        splashController.percentageText = Add<TextMeshProUGUI>(Make("Percentage", splash.transform));
        splashController.loadingText = Add<TextMeshProUGUI>(Make("Loading", splash.transform));
        splashController.versionText = Add<TextMeshProUGUI>(Make("Version", splash.transform));

        apps = Make("Apps");
        Add<ContainerAppsController>(apps);
        // Each app button gets an Image, a Button and a ButtonAppsEntity, so the click command can
        // invoke it.
        foreach (var name in AppButtons)
        {
            var button = Make(name, apps.transform);
            Add<Image>(button);
            Add<Button>(button);
            Add<ButtonAppsEntity>(button);
        }
    }

    /// <summary>A portal in front of the main workspace into the portal workspace, and its exit.</summary>
    void BuildPortal()
    {
        portal = Make("Portal", mainWorkspace.transform);
        portal.transform.localPosition = new Vector3(0, 0, 60);
        var entity = Add<PortalEntity>(portal);
        entity.portalWorkspace = portalWorkspace;
        entity.previousWorkspace = mainWorkspace;
        var cameraObject = Make("PortalCamera", portal.transform);
        entity.portalCamera = Add<Camera>(cameraObject);
        var portalCamera = Add<PortalCamera>(cameraObject);
        portalCamera.portal = portalWorkspace.transform;
        portalCamera.otherPortal = portal.transform;
        // The private portalEntity field is set by reflection; the name must match exactly.
        typeof(PortalCamera).GetField("portalEntity", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(portalCamera, entity);
        entity.portalRenderer = Add<MeshRenderer>(Make("Renderer", portal.transform));
        // A single material; Show reads materials[0].mainTexture to check the portal texture.
        entity.portalRenderer.materials = new[] { new Material { name = "Portal" } };

        var entryReceiver = Make("EntryReceiver", portalWorkspace.transform);
        // The entry receiver sits 10 units behind the portal workspace origin.
        entryReceiver.transform.localPosition = new Vector3(0, 0, -10);
        var exitReceiver = Make("ExitReceiver", mainWorkspace.transform);
        // The exit receiver sits at z 50, 10 units short of the portal at 60.
        exitReceiver.transform.localPosition = new Vector3(0, 0, 50);
        entity.portalEnterCollider = Teleporter("Entry", portal.transform, Vector3.zero, -90, entity, entryReceiver.transform);
        entity.portalExitCollider = Teleporter("Exit", portalWorkspace.transform, new Vector3(0, 0, -15), 90, entity, exitReceiver.transform);
        // Added last, after the portal camera and renderer are assigned.
        Add<PortalTextureSetup>(portal);
    }

    /// <summary>
    /// Builds a 20 by 20 by 2 trigger tilted by angle about x, which teleports to receiver. The
    /// rotation is set in world space, not relative to the parent.
    /// </summary>
    static GameObject Teleporter(string name, Transform parent, Vector3 position, float angle, PortalEntity entity, Transform receiver)
    {
        var go = Make(name, parent);
        go.transform.localPosition = position;
        go.transform.rotation = Quaternion.Euler(angle, 0, 0);
        var box = Add<BoxCollider>(go);
        box.size = new Vector3(20, 20, 2);
        box.isTrigger = true;
        var teleporter = Add<PortalTeleporter>(go);
        teleporter.portalEntity = entity;
        teleporter.reciever = receiver;
        return go;
    }

    /// <summary>
    /// Builds a 16 by 10 window with a header band (y 4.5 to 5.5), a body collider (y -5 to 4) and
    /// four thin borders around it.
    /// </summary>
    GameObject BuildWindowPrefab()
    {
        var root = Make("Window", tag: "Window");
        Engine.MakePrefab(root);
        var window = Add<WindowEntity>(root);
        Add<Rigidbody>(root).isKinematic = true;
        Box(root, 16, 10);
        window.canvas = Add<Canvas>(root);

        var header = Make("Header", root.transform, "Header", "Header");
        header.transform.localPosition = new Vector3(0, 5, 0);
        window.headerCollider = Box(header, 16, 1);
        window.headerEntity = Add<HeaderEntity>(header);
        window.headerEntity.headerUi = Add<HeaderUi>(header);
        window.headerEntity.headerUi.headerEntity = window.headerEntity;
        window.headerEntity.headerImage = Add<Image>(header);
        // The header starts in the disabled colour; the out parameter writes straight into the
        // image colour.
        ColorUtility.TryParseHtmlString(HeaderUi.HEADER_DISABLED, out window.headerEntity.headerImage.color);
        window.headerEntity.title = Add<TMP_InputField>(Make("Title", header.transform));

        // The control area sits at the right end of the header and 0.05 in front of it, on its own
        // layer.
        var control = Make("ControlWindow", header.transform, layer: "ControlWindow");
        control.transform.localPosition = new Vector3(6.5f, 0, -0.05f);
        Box(control, 3, 1);
        var controlUi = Add<ControlWindowUi>(control);
        window.controlWindow = Add<ControlWindow>(control);
        window.controlWindow.windowEntity = window;
        window.headerEntity.controlWindowUi = window.controlWindow;
        // The icon lists and the buttons share this order, so index i means the same action in
        // each.
        var actions = new[] { "TrueToSize", "FullScreen", "Close" };
        controlUi.defaultIcon = Blank("default");
        controlUi.selectedIcons = actions.Select(a => Blank("selected-" + a)).ToList();
        controlUi.hoveredIcons = actions.Select(a => Blank("hovered-" + a)).ToList();
        for (int i = 0; i < actions.Length; i++)
        {
            var button = Make(actions[i], control.transform);
            // The buttons are placed at x -1, 0 and 1 inside the control area.
            button.transform.localPosition = new Vector3(i - 1, 0, 0);
            Add<Image>(button).sprite = controlUi.defaultIcon;
            Add<Button>(button);
        }

        window.bodyPanel = Make("Body", root.transform);
        window.bodyPanel.transform.localPosition = new Vector3(0, -0.5f, 0);
        var webview = Make("Webview", window.bodyPanel.transform);
        Add<WebViewPrefab>(webview);
        window.webviewController = Add<WebviewController>(webview);
        // The hit surface is a 16 by 9 collider on the Webview layer, two levels under Webview.
        Box(Make("Collider", Make("Surface", webview.transform).transform, layer: "Webview"), 16, 9);

        // Each tuple is (name, x, y, width, height). The order matters: WindowResizing treats
        // borders[0] as the top border.
        var borders = new[] { ("BorderTop", 0f, 5.5f, 16f, 0.1f), ("BorderBottom", 0f, -5f, 16f, 0.1f), ("BorderLeft", -8f, 0f, 0.1f, 10f), ("BorderRight", 8f, 0f, 0.1f, 10f) };
        window.borders = borders.Select(b =>
        {
            var border = Make(b.Item1, root.transform);
            border.transform.localPosition = new Vector3(b.Item2, b.Item3, 0);
            Box(border, b.Item4, b.Item5);
            return border;
        }).ToArray();
        return root;
    }

    /// <summary>
    /// Without includeInactive, inactive windows are skipped. Windows in the portal workspace are
    /// not listed.
    /// </summary>
    public IEnumerable<WindowEntity> Windows() =>
        mainWorkspace.GetComponentsInChildren<WindowEntity>();

    /// <summary>The object at a path of names from a root, e.g. Apps/Portfolio.</summary>
    public GameObject Find(string path)
    {
        var names = path.Split('/');
        Transform current = new[] { player, mainWorkspace, gameManagerObject, initHttpObject, splash, apps }
            .FirstOrDefault(g => g.name == names[0])?.transform;
        foreach (var name in names.Skip(1))
        {
            current = current?.Cast<Transform>().FirstOrDefault(t => t.name == name);
        }
        return current?.gameObject;
    }
}
