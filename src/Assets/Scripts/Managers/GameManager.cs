/*
 * Holds shared references for the other scripts, such as CameraController and TrackpadUtilities.
 * Awake fills them from components on the same object, then finds InitHttp, the apps container,
 * the splash screen and the tagged player in the scene. Those objects must exist when Awake runs,
 * and readers should use the references only after Awake, for example in Start.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public WindowEntity activeWindow;
    public InitHttp initHttp;
    public CameraController cameraController;
    public ContainerAppsController containerAppsController;
    public SplashScreenController splashScreenController;
    public PersistencyManager persistencyManager;
    public InstantiateWindowController instantiateWindowController;
    public WorkspaceController workspaceController;
    public ControlHeaderState controlHeaderState;
    public MouseWindowRules mouseWindowRules;
    public TrackpadWindowRules trackpadWindowRules;
    public TrackpadUtilities trackpadUtilities;
    public CursorController cursorController;
    public WindowResizing windowResizing;

    void Awake()
    {
        persistencyManager = GetComponent<PersistencyManager>();
        instantiateWindowController = GetComponent<InstantiateWindowController>();
        workspaceController = GetComponent<WorkspaceController>();
        controlHeaderState = GetComponent<ControlHeaderState>();
        mouseWindowRules = GetComponent<MouseWindowRules>();
        trackpadWindowRules = GetComponent<TrackpadWindowRules>();
        trackpadUtilities = GetComponent<TrackpadUtilities>();
        cursorController = GetComponent<CursorController>();
        windowResizing = GetComponent<WindowResizing>();

        // Scene-wide lookups; each finds the first match, so each object is expected to appear
        // once.
        initHttp = FindFirstObjectByType<InitHttp>();
        containerAppsController = FindFirstObjectByType<ContainerAppsController>();
        splashScreenController = FindFirstObjectByType<SplashScreenController>();
        // Throws if no object is tagged Player.
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
    }
}
