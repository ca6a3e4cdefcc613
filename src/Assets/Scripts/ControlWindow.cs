/*
 * Drives a window's header action buttons, which Awake wires by child index to full-screen
 * toggling and closing. Entering full screen hands input to the webview and the active window
 * rules, saves the window's transform, and moves it to a fixed spot at unit scale. Leaving resets
 * both rule sets and restores the saved scale and position. After either path, header scale is
 * reapplied from the shared ControlHeaderState flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Threading.Tasks;


public class ControlWindow : MonoBehaviour
{
    public WindowEntity windowEntity;
    /// <summary>
    /// Local position the window is moved to while it is full screen.
    /// </summary>
    Vector3 fullScreenPosition = new Vector3(0, -0.25f, 9.3f);
    public ControlWindowUi controlWindowUi;
    public List<Button> buttons;
    GameManager gameManager;
    ControlHeaderState controlHeaderState;
    Vector3 previousWindowPosition;
    Vector3 previousWindowScale;
    Vector3 previousUiScale;
    Vector3 previousHeaderPanelScale;

    void Awake()
    {
        controlWindowUi = GetComponent<ControlWindowUi>();
        buttons = new List<Button>(GetComponentsInChildren<Button>());
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        controlHeaderState = gameManager.GetComponent<ControlHeaderState>();
        SetControlActionButtons();
    }

    /// <summary>
    /// The window-rule awaits finish before the transform is saved and moved. The flag is flipped
    /// on the entering path before SetUiScale reads it.
    /// </summary>
    public async Task SetFullScreenStatus()
    {
        bool isFullScreen = controlHeaderState.isFullScreen;
        if (!isFullScreen){
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(false, 0.5f));
            windowEntity.webviewController.SetWebviewActive(true);
            windowEntity.boxCollider.enabled = false;
            windowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
            // Only the rule set that matches the current input mode is given the window.
            if (gameManager.cameraController.inputState == InputState.Trackpad)
            {
                await gameManager.trackpadWindowRules.SetActiveWindow(null, windowEntity);
            }
            else{
                await gameManager.mouseWindowRules.SetActiveWindow(null, windowEntity);
            }
            // Runs before any other scale change, so the saved values are the pre-full-screen ones
            // that the leaving path restores.
            SetWindowTransform();
            controlHeaderState.isFullScreen = !controlHeaderState.isFullScreen;
            gameManager.cursorController.SetCursorImage((int)CursorType.Mouse);
        }
        else
        {
            await gameManager.trackpadWindowRules.ResetTrackpadWindow();
            await gameManager.mouseWindowRules.ResetMouseWindow();
            windowEntity.webviewController.SetWebviewActive(false);
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            windowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
            // Puts back the scale and position captured by SetWindowTransform when full screen was
            // entered.
            windowEntity.transform.localScale = previousWindowScale;
            windowEntity.transform.position = previousWindowPosition;
        }
        SetUiScale();
    }

    public void CloseWindow()
    {
        // The title is the window type plus id plus one, so id 2 becomes "<type> 3". It is saved
        // before the GameObject is destroyed.
        gameManager.workspaceController.SaveTitle($"{windowEntity.windowType} {windowEntity.id + 1}", windowEntity);
        Destroy(windowEntity.gameObject);
    }

    public void SetControlActionButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            // Each button's child-order index is matched against ActionButton values. TrueToSize
            // gets no listener, and indexes with no matching case are left alone.
            switch (i)
            {
                case (int)ActionButton.TrueToSize:
                    break;
                case (int)ActionButton.FullScreen:
                    buttons[i].onClick.AddListener(async () => { await SetFullScreenStatus(); });
                    break;
                case (int)ActionButton.Close:
                    buttons[i].onClick.AddListener(() => { CloseWindow(); });
                    break;
            }
        }
    }

    void SetWindowTransform()
    {
        previousWindowPosition = windowEntity.transform.position;
        previousWindowScale = windowEntity.transform.localScale;
        previousUiScale = windowEntity.controlWindow.transform.localScale;
        previousHeaderPanelScale = windowEntity.headerEntity.transform.localScale;

        windowEntity.transform.localScale = Vector3.one;
        windowEntity.transform.localPosition = fullScreenPosition;
    }

    void SetUiScale()
    {

        Vector3 headerScale;
        Vector3 uiScale;
        // Full screen uses unit scale for the header and its children; otherwise the scales saved
        // on entry are put back.
        if (gameManager.controlHeaderState.isFullScreen)
        {
            uiScale = Vector3.one;
            headerScale = Vector3.one;
        }
        else
        {
            uiScale = previousUiScale;
            headerScale = previousHeaderPanelScale;
        }

        windowEntity.headerEntity.transform.localScale = headerScale;
        // Only direct children of the header are rescaled, each to the same uiScale.
        foreach (Transform child in windowEntity.headerEntity.transform)
        {
            child.transform.localScale = uiScale;
        }
    }
}
