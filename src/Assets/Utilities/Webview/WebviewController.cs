/*
 * Ties a web view prefab to its window, found two parents up, and toggles its input. For
 * Window-tagged windows, Start waits for initialization, then on each URL change that differs from
 * the stored settings writes the new URL into the settings and queues a save.
 */
using Vuplex.WebView;

using UnityEngine;

public class WebviewController : MonoBehaviour
{
    public int[] contentResolution;
    public WindowEntity windowEntity;
    public WebViewPrefab webViewPrefab;
    private bool isWebviewActive;
    private void Awake()
    {
        webViewPrefab = GetComponent<WebViewPrefab>();
        windowEntity = transform.parent.parent.GetComponent<WindowEntity>();
    }

    private async void Start()
    {
        if (windowEntity.CompareTag("Window"))
        {
            await webViewPrefab.WaitUntilInitialized();
            webViewPrefab.WebView.UrlChanged += async (sender, eventArgs) =>
            {
                Debug.Log("URL changed: " + eventArgs.Url);
                // Comparing with the stored url prevents a save when the reported URL already
                // matches the settings.
                if (eventArgs.Url != windowEntity.windowSettings.url)
                {
                    windowEntity.SetWindowSettings(windowEntity, windowEntity.gameManager.initHttp.workspaces[0].Id, windowSettings: null, url: eventArgs.Url);
                    await windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true);
                }
            };
        }
    }

    public void SetWebviewActive(bool isActive)
    {
        // Repeated calls with the same value do nothing; the flag starts false, so a first
        // SetWebviewActive(false) changes nothing.
        if (isWebviewActive == isActive) return;
        webViewPrefab.ClickingEnabled = isActive;
        webViewPrefab.HoveringEnabled = isActive;
        webViewPrefab.ScrollingEnabled = isActive;
        isWebviewActive = isActive;
    }
}
