/*
 * Spawns browser windows from the prefab at index 1 of `windows`, parents them under the main
 * workspace, sets up each WindowEntity's header, resizing and parent links, then loads its URL
 * once the browser component is ready. InstantiateApp handles saved or new apps,
 * InstantiateActionWindow handles child windows, and both go through SetWindowProperties and then
 * SetWebviewProperties in that order, because the isActionWindow flag set in the first decides
 * whether the second queues a save. gameManager.activeWindow is shared state: action windows read
 * it as their parent, and portfolio or non-action windows replace it only after their URL load
 * finishes.
 */
using UnityEngine;
using Vuplex.WebView;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.LowLevel;
using System.Threading.Tasks;
using InitData;

public class InstantiateWindowController : MonoBehaviour
{
    public Camera mainCamera;
    public GameObject mainWorkspace;
    public List<GameObject> windows;
    
    [SerializeField] private float zOffeset;
    
    private GameManager gameManager;
    private WorkspaceController workspaceController => GetComponent<WorkspaceController>();

    private void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }

    void Update()
    {

    }

    public async void InstantiateApp(string id, string appId, string title, string url, Vector3? position = null,
        Vector3? scale = null, int[] contentResolution = null, bool isLoaded = false)
    {
        // With no position given, the window spawns along the camera's forward axis at three times
        // zOffeset, e.g. zOffeset 2 puts it 6 units in front of the camera.
        Vector3 spawnPosition = position ?? mainCamera.transform.position + mainCamera.transform.forward * (zOffeset * 3f);
        // Only the second prefab in `windows` is used, so the list needs at least two entries.
        GameObject windowClone = Instantiate(windows[1], spawnPosition, Quaternion.identity);
        
        // Passing true keeps the spawn point in world space rather than reinterpreting it in the
        // workspace's local space.
        windowClone.transform.SetParent(mainWorkspace.transform, true);

        WindowEntity windowEntity = windowClone.GetComponent<WindowEntity>();

        // check if it is portfolio
        if(url.Contains("localhost:4004")){
            // The flag is set before the settings and save steps so the window is already marked
            // as a portfolio when it is queued and when CleanUpActionWindows checks it.
            windowEntity.isPortfolio = true;
        }

        SetWindowProperties(windowEntity, title, scale: scale);

        // The workspace id always comes from the first workspace that InitHttp loaded.
        windowEntity.SetWindowSettings(windowEntity, gameManager.initHttp.workspaces[0].Id, appId, id, contentResolution, url);

        // The active window is switched only after this await, which lasts at least two seconds
        // because of the fixed delays in SetWebviewProperties.
        await SetWebviewProperties(windowEntity, url, contentResolution, isLoaded);

        
        if(url.Contains("localhost:4004")){
            gameManager.activeWindow = windowEntity;
        }
        
        Debug.Log($"Instantiated {windowEntity.windowSettings.title} at {spawnPosition} with URL: {url}");
    }


    /// <summary>
    /// Unlike InstantiateApp, this returns a Task and can be awaited; a non-action window becomes
    /// the active window once its URL has loaded.
    /// </summary>
    public async Task InstantiateActionWindow(string title, Vector3 position, string websocketId, string url, bool isActionWindow = false, Vector3? scale = null, int[] contentResolution = null)
    {
        GameObject windowClone =
            Instantiate(windows[1], position, Quaternion.identity);

        windowClone.transform.SetParent(mainWorkspace.transform, true);

        WindowEntity windowEntity = windowClone.GetComponent<WindowEntity>();

        SetWindowProperties(windowEntity, title, websocketId, isActionWindow, scale);
        
        await SetWebviewProperties(windowEntity, url, contentResolution);
        
        // set the active window to the new window
        if (!isActionWindow)
        {
            gameManager.activeWindow = windowEntity;
        }

        Debug.Log($"Instantiated window at {position} with URL: {url}");
    }
    
    
    /// <summary>
    /// The action-window branch needs gameManager.activeWindow to be set, because the new window
    /// copies its workspace and becomes one of its actionWindows, linked in both directions.
    /// </summary>
    public void SetWindowProperties(WindowEntity windowEntity, string title, string websocketId = "", bool isActionWindow = false, Vector3? scale= null)
    {
        if(isActionWindow)
        {
            windowEntity.workspaceEntity = gameManager.activeWindow.workspaceEntity;
            windowEntity.parentPortfolio = gameManager.activeWindow;
            windowEntity.parentPortfolio.actionWindows.Add(windowEntity);
        }
        
        windowEntity.transform.localScale = scale ?? Vector3.one;
        windowEntity.name = title;
        windowEntity.websocketId = websocketId;
        windowEntity.isActionWindow = isActionWindow;

        windowEntity.headerEntity.title.text = title;
        // The shared resizer is repointed to the newest window before its header and top border
        // are sized, so it targets whichever window was configured last.
        gameManager.windowResizing.windowEntity = windowEntity;
        
        gameManager.windowResizing.SetHeaderChildSize(windowEntity);
        gameManager.windowResizing.SetBorderTopPosition(windowEntity);
        
        //End - Set Window Properties
        windowEntity.headerEntity.headerUi.DisableControlWindowEvents(windowEntity);
        
    }

    /// <summary>
    /// The browser is given one second before and one second after initialization; the URL is
    /// loaded before the resize. Windows that are neither loaded from saves nor action windows are
    /// queued for a save.
    /// </summary>
    public async Task SetWebviewProperties(WindowEntity windowEntity, string url, int[] contentResolution = null, bool isLoaded = false)
    {
        await Task.Delay(1000);
        await windowEntity.webviewController.webViewPrefab.WaitUntilInitialized();
        await Task.Delay(1000);
        windowEntity.webviewController.webViewPrefab.WebView.LoadUrl(url);
        
        // With no resolution given, 1920x1080 is used; a supplied array must hold at least two
        // values, width then height.
        contentResolution = contentResolution == null ? new[] {1920, 1080} : contentResolution;

        windowEntity.webviewController.contentResolution = contentResolution;
        windowEntity.webviewController.webViewPrefab.WebView.Resize(contentResolution[0], contentResolution[1]);
        
        // Windows restored from saves are sized to their stored resolution and skip the save
        // queue, since their record already exists.
        if (isLoaded) gameManager.windowResizing.ResizeContentResolution(windowEntity);

        if (windowEntity.isActionWindow == false && !isLoaded) await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity);
    }
    
    public void CleanUpActionWindows()
    {
        // Only a portfolio active window is pruned; entries that are null or whose Unity object
        // has been destroyed are dropped, and a new list replaces the old one.
        if(gameManager.activeWindow != null && gameManager.activeWindow.isPortfolio)
            gameManager.activeWindow.actionWindows = gameManager.activeWindow.actionWindows
                .Where(window => window != null && !window.Equals(null) && window.gameObject != null)
                .ToList();
    }
    
    private Vector3 lastInstantiatedPosition = new Vector3(0, 2000, 0);
    private const int ceilingIncrement = 2000;
}
