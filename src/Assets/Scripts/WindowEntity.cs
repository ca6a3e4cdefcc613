/*
 * Holds one scene window's references and saved settings and wires them at startup. Awake finds
 * the GameManager, gives the canvas the Player's camera and caches the physics components. Start
 * links a non-action window to the WorkspaceEntity on its parent. SetWindowSettings copies a
 * window's transform and title into a new WindowSettings.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindowEntity: MonoBehaviour {

    public GameManager gameManager;
    public WebviewController webviewController;
    public HeaderEntity headerEntity;
    public GameObject bodyPanel;
    public BoxCollider headerCollider;
    public GameObject[] borders;
    public Rigidbody rb;
    public BoxCollider boxCollider;
    public Vector3 targetPosition;
    public WorkspaceEntity workspaceEntity;
    public ControlWindow controlWindow;
    public Canvas canvas;
    public bool isPortfolio = false;
    public WindowEntity parentPortfolio;
    public int id = 0;
    public string websocketId;
    public bool isActionWindow = false;
    public WindowType windowType = WindowType.App;
    
    /// <summary>
    /// Action windows opened for this window; the WebSocket client closes them by walking this
    /// list.
    /// </summary>
    public List<WindowEntity> actionWindows = new List<WindowEntity>();
    public WindowSettings windowSettings = new WindowSettings();

    void Awake() {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();

        rb = GetComponent<Rigidbody>();
        boxCollider = GetComponent<BoxCollider>();
        targetPosition = rb.position;
        canvas.worldCamera = GameObject.FindWithTag("Player").GetComponent<CameraController>().mainCamera;
    }

    void Start() {

        if (!isActionWindow) {
            // A non-action window must sit under a parent that has a WorkspaceEntity. An action
            // window keeps whatever workspace was assigned to it.
            workspaceEntity = transform.parent.gameObject.GetComponent<WorkspaceEntity>();
        }
    }


    public void SetWindowSettings(WindowEntity windowEntity, string workspaceId = "", string appId = "", string id = "", int[] contentResolution = null, string url = "", bool isLoaded = false, WindowSettings windowSettings = null) {

        // Empty or null arguments keep the old values: guid and url stay when the argument is "",
        // and contentResolution falls back to the old array and then to 1920x1080. For appId, an
        // existing non-empty value wins over the argument. workspaceId is always replaced, so
        // leaving it out stores "".
        var settings = new WindowSettings
        {
            workspaceId = workspaceId,
            appId = windowEntity.windowSettings.appId == "" ? appId : windowEntity.windowSettings.appId,
            guid = id == "" ? windowEntity.windowSettings.guid : id,
            position = new float[] { windowEntity.transform.position.x, windowEntity.transform.position.y, windowEntity.transform.position.z },
            scale = new float[] { windowEntity.transform.localScale.x, windowEntity.transform.localScale.y, windowEntity.transform.localScale.z },
            contentResolution = contentResolution ?? windowEntity.windowSettings.contentResolution ?? new int[] { 1920, 1080 },
            url = url == "" ? windowEntity.windowSettings.url : url,
            title = windowEntity.headerEntity.title.text
        };

        windowEntity.windowSettings = settings;
    }
}
