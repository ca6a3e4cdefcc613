/*
 * Selects and moves windows from trackpad input, sharing the active window with GameManager and
 * MouseWindowRules. Update raycasts a click against the Header and Webview layers and calls
 * SetActiveWindow, which disables the window's colliders and sets double-tap mode on two header
 * taps within half a second. In double-tap mode, pan deltas from trackpadUtilities move the
 * window's targetPosition and may pan the camera at the screen edge, and zoom changes push the
 * window in depth. FixedUpdate eases the rigidbody toward targetPosition. Escape or a click on
 * empty space, once panning stops, resets the camera and calls ResetTrackpadWindow to restore
 * colliders, save and deselect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using Vuplex.WebView;

public class TrackpadWindowRules : MonoBehaviour
{
    /// <summary>
    /// Longest gap in seconds between two header taps that SetDoubleTap still counts as a double
    /// tap.
    /// </summary>
    private float timeThreshold = 0.5f;
    private CameraController cameraController;
    private GameManager gameManager;
    public float panSpeed = 2f;
    private Ray ray;
    private int headerBorderMask;
    private int webviewBorderMask;
    private float lastTapTime;
    private float decay = 3f;
    public WindowEntity activeWindow;
    public bool isDoubleTap;
    /// <summary>
    /// Set by Escape or by a click outside any window; the reset itself waits until pan deltas drop
    /// below 1.
    /// </summary>
    public bool escPressed;
    private float positionZ;
    /// <summary>
    /// Set once OverlappedWindow has moved this window in front of another, so the move does not
    /// repeat while the backward ray still hits it.
    /// </summary>
    public bool isOverlapped;
    private bool isHeaderHit;
    private Vector3 cameraDistance;
    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        headerBorderMask = LayerMask.GetMask("Header");
        webviewBorderMask = LayerMask.GetMask("Webview");
    }

    async void Update()
    {
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);
            // Selection needs a fresh press, trackpad input mode, the default cursor and a hit;
            // the raycast comes last, so it runs only when the other checks pass.
            if (Mouse.current.leftButton.wasPressedThisFrame 
            && cameraController.inputState == InputState.Trackpad 
            && gameManager.cursorController.isDefaultCursor
            && Physics.Raycast(ray, out RaycastHit rayHit, float.PositiveInfinity, headerBorderMask | webviewBorderMask))
            {
                isHeaderHit = rayHit.collider.tag == "Header";
                await SetActiveWindow(rayHit);
            }
            if (activeWindow != null)
            {
                // A fresh press that hits no header or webview marks the window for reset.
                if (Mouse.current.leftButton.wasPressedThisFrame && cameraController.inputState == InputState.Trackpad && gameManager.cursorController.isDefaultCursor)
                {
                    if (!Physics.Raycast(ray, out RaycastHit escRayHit, float.PositiveInfinity, headerBorderMask | webviewBorderMask))
                    {
                        escPressed = true;
                    }
                }
                // A delta above 1 on either axis counts as an active pan gesture.
                if (Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) > 1f || Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) > 1f)
                {
                    if (Keyboard.current.escapeKey.wasPressedThisFrame)
                    {
                        escPressed = true;
                    }
                    // While a reset is pending, Update returns here, which also skips the zoom and
                    // release handling below for this frame.
                    if (escPressed)
                    {
                        return;
                    }
                    if (isDoubleTap)
                    {
                        // Window and camera targets both come from GetTargetPosition with true as
                        // the first argument; SetPositionZ records the window's z first, and the
                        // window target is floor-clamped from the rigidbody's position.
                        Vector3 translation = gameManager.trackpadUtilities.GetTargetPosition(true, cameraController.lastZoom, activeWindow.gameObject);
                        SetPositionZ();
                        activeWindow.targetPosition = cameraController.GetFloorClamp(activeWindow.rb.position, translation);
                        
                        Vector3 cameraPos = gameManager.trackpadUtilities.GetTargetPosition(true, cameraController.lastZoom, cameraController.gameObject);
                        Vector3 finalPosition = new Vector3(cameraPos.x, cameraPos.y, cameraController.targetPosition.z);
                        // The camera jumps to the target only when the window sits at an edge and
                        // the pan points further out.
                        if (IsWindowAtBorder(finalPosition))
                        {
                            cameraController.targetPosition = finalPosition;
                        }
                    }
                }
                // A changed zoom is applied once: velocity becomes zoom times 1000 upward (zoom
                // 0.002 gives (0,2)), the window target shifts by the GetTargetPosition(false,
                // ...) offset, and lastZoom is updated so the next frame sees no change.
                if (cameraController.lastZoom != gameManager.trackpadUtilities.zoom && isDoubleTap)
                {
                    cameraController.scrollVelocity = Vector2.zero;
                    cameraController.scrollVelocity += (gameManager.trackpadUtilities.zoom * Vector2.up * 1000);
                    activeWindow.targetPosition += gameManager.trackpadUtilities.GetTargetPosition(false, cameraController.lastZoom, activeWindow.gameObject);
                    cameraController.lastZoom = gameManager.trackpadUtilities.zoom;
                    cameraController.SetZoomState(cameraController.lastZoom);
                }
                // The reset waits for both deltas to be below 1; a delta of exactly 1 falls into
                // neither branch.
                if (Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) < 1f && Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) < 1f)
                {
                    if (escPressed || Keyboard.current.escapeKey.wasPressedThisFrame)
                    {
                        if (activeWindow != null)
                        {
                            escPressed = false;
                            cameraController.ResetCamera();
                            await ResetTrackpadWindow();
                        }
                    }
                }
                if (Mouse.current.leftButton.wasReleasedThisFrame)
                {
                    escPressed = false;
                    isHeaderHit = false;
                }
            }
        }
    }

    /// <summary>
    /// Eases the rigidbody toward targetPosition whenever they differ, e.g. scrollDecay 5 with a
    /// 0.02 s step covers about 9.5% of the gap; both the rigidbody and the transform are
    /// floor-clamped.
    /// </summary>
    public void FixedUpdate()
    {
        if (activeWindow != null && activeWindow.targetPosition != activeWindow.rb.position)
        {
            Vector3 interpolatedTarget = Vector3.Lerp(activeWindow.rb.position, activeWindow.targetPosition, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.fixedDeltaTime));
            activeWindow.rb.MovePosition(cameraController.GetFloorClamp(activeWindow.rb.position, interpolatedTarget));
            activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.transform.position, interpolatedTarget);
        }
    }

    /// <summary>
    /// Resolves the window in the same three steps as MouseWindowRules: the collider's parent, the
    /// WebviewController two levels up, then the collider itself. Selecting also disables the
    /// window's colliders, and a double tap clears any selection held by mouseWindowRules.
    /// </summary>
    public async Task SetActiveWindow(RaycastHit? hit = null, WindowEntity windowEntity = null)
    {
        WindowEntity newActiveWindow = windowEntity;
        if (hit != null)
        {
            newActiveWindow = hit?.collider.transform.parent.gameObject.GetComponent<WindowEntity>()
                ?? hit?.collider.transform.parent.parent.GetComponent<WebviewController>().windowEntity
                ?? hit?.collider.transform.GetComponent<WindowEntity>();
        }
        if (activeWindow != newActiveWindow)
        {
            if (activeWindow != null) await ResetTrackpadWindow();
            activeWindow = newActiveWindow;
            gameManager.activeWindow = activeWindow;
            activeWindow.headerEntity.headerUi.SetHeaderColor(true);
        }
        // Runs on every selection, including a reselection of the same window; disabling happens
        // without delay.
        StartCoroutine(SetCollider(activeWindow, false));
        if (Mouse.current.leftButton.wasPressedThisFrame && activeWindow != null && !isDoubleTap) SetDoubleTap();
        if (isDoubleTap)
        {
            activeWindow.webviewController.SetWebviewActive(false);
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            // ResetMouseWindow also queues a save for any window still selected on the mouse side.
            await gameManager.mouseWindowRules.ResetMouseWindow();
            return;
        }
        if (activeWindow.transform.parent.CompareTag(activeWindow.workspaceEntity.tag) && !isDoubleTap)
        {
            // Records world z here, unlike MouseWindowRules, which records local z.
            positionZ = activeWindow.transform.position.z;
        }
        cameraDistance = cameraController.transform.position - WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
        
        activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();
    }

    public void SetWorkspaceParent()
    {
    }

    public void SetCameraParent()
    {
    }

    /// <summary>
    /// Stores the active window's world z in positionZ; WaitForOldPosition moves windows back to
    /// it.
    /// </summary>
    public void SetPositionZ()
    {
        if (activeWindow != null)
        {
            positionZ = activeWindow.transform.position.z;
        }
    }

    public async Task ResetTrackpadWindow()
    {
        if (activeWindow != null)
        {
            // Zeroing lastTapTime measures the next tap from time zero, so it can pair only while
            // Time.time is at most 0.5 s.
            lastTapTime = 0;
            // Colliders come back on after SetCollider's 0.25 s delay.
            StartCoroutine(SetCollider(activeWindow, true));
            activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
            gameManager.controlHeaderState.isFullScreen = false;
            activeWindow.webviewController.SetWebviewActive(false);
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            activeWindow.headerEntity.headerUi.SetHeaderColor(false);
            activeWindow.SetWindowSettings(activeWindow, gameManager.initHttp.workspaces[0].Id, windowSettings: null, url: "");
            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow, true);
            isDoubleTap = false;
            escPressed = false;
            isOverlapped = false;
            activeWindow = null;
            gameManager.activeWindow = null;
        }
    }

    /// <summary>
    /// Every 0.1 s, sets the window's z to positionZ until the floored values match or the window
    /// is destroyed; e.g. z 12.7 and positionZ 12.2 both floor to 12 and stop the loop at once.
    /// </summary>
    IEnumerator WaitForOldPosition(WindowEntity window)
    {
        while (window != null)
        {
            if (Mathf.FloorToInt(window.transform.position.z) == Mathf.FloorToInt(positionZ))
            {
                break;
            }
            window.transform.position = new Vector3(window.transform.position.x, window.transform.position.y, positionZ);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Enabling waits 0.25 s and disabling is immediate; the status applies to the window's box
    /// collider and to the BoxCollider of each border.
    /// </summary>
    IEnumerator SetCollider(WindowEntity activeWindow, bool status)
    {
        if (status)
        {
            yield return new WaitForSeconds(0.25f);
        }
        activeWindow.boxCollider.enabled = status;
        foreach (var border in activeWindow.borders)
        {
            border.GetComponent<BoxCollider>().enabled = status;
        }
    }

    /// <summary>
    /// Counts only header taps: a tap 0.3 s after the last sets isDoubleTap and one 0.8 s after
    /// clears it; lastTapTime is updated either way.
    /// </summary>
    private void SetDoubleTap()
    {
        if (isHeaderHit)
        {
            float timeSinceLastTap = Time.time - lastTapTime;
            isDoubleTap = timeSinceLastTap <= timeThreshold;
            lastTapTime = Time.time;
        }
    }

    /// <summary>
    /// Runs only for a window parented to the Player object and not in double-tap mode; casts 100
    /// units along the window's -forward to find another Window-tagged collider.
    /// </summary>
    private void OverlappedWindow()
    {
        if (activeWindow != null && !isDoubleTap && activeWindow.transform.parent.CompareTag("Player"))
        {
            var position = activeWindow.transform.position;
            Debug.DrawRay(position, -activeWindow.transform.forward * 100f, Color.red);
            if (Physics.Raycast(position, -activeWindow.transform.forward, out RaycastHit hit, 100f)
                && hit.collider.CompareTag("Window") && hit.collider.gameObject != activeWindow.gameObject)
            {
                if (!isOverlapped)
                {
                    // Places this window 10 units below the hit window's z unless that comes
                    // within 15 of the camera, e.g. camera z -18 and hit z 5 give -5, then 18 - 5
                    // = 13 < 15, so -8.
                    float newPos = hit.transform.position.z - 10f;
                    if (Mathf.Abs(cameraController.transform.position.z) - Mathf.Abs(newPos) < 15f)
                    {
                        newPos = cameraController.transform.position.z + 10f;
                    }
                    activeWindow.transform.position = new Vector3(activeWindow.transform.position.x, activeWindow.transform.position.y, newPos);
                    hit.transform.position = new Vector3(hit.transform.position.x, hit.transform.position.y, hit.transform.position.y + 2f);
                    isOverlapped = true;
                }
            }
            else
            {
                // Clears the flag once the ray no longer hits another window, allowing a new move.
                if (isOverlapped) isOverlapped = false;
            }
        }
    }

    /// <summary>
    /// True only when the window centre is within 5% of a viewport edge and the camera's move
    /// toward finalPosition points further toward that edge; at viewport x 0.97, a positive
    /// direction x gives true and a negative one gives false.
    /// </summary>
    private bool IsWindowAtBorder(Vector3 finalPosition)
    {
        float edgeThreshold = 0.05f;
        Vector3 windowViewportPosition = cameraController.mainCamera.WorldToViewportPoint(activeWindow.transform.position);
        Vector3 direction = (finalPosition - cameraController.targetPosition).normalized;

        bool atLeft = windowViewportPosition.x < edgeThreshold;
        bool atRight = windowViewportPosition.x > 1f - edgeThreshold;
        bool atBottom = windowViewportPosition.y < edgeThreshold;
        bool atTop = windowViewportPosition.y > 1f - edgeThreshold;

        bool trueAtLeft = atLeft && direction.x < 0;
        bool trueAtRight = atRight && direction.x > 0;
        bool trueAtBottom = atBottom && direction.y < 0;
        bool trueAtTop = atTop && direction.y > 0;

        return trueAtLeft || trueAtRight || trueAtBottom || trueAtTop;
    }
}
