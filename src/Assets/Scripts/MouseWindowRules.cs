/*
 * Selects, drags and depth-moves one window at a time with the mouse. Each frame Update casts a
 * ray from the cursor against the Header and Webview layers: a left press that hits calls
 * SetActiveWindow, and a press that misses calls ResetMouseWindow. SetActiveWindow records a grab
 * offset and a camera offset, which FixedUpdate then uses to drag the window by its header and to
 * pan the camera when the window nears the screen edge. Two header presses within half a second
 * set isDoubleClick, which turns the mouse wheel into depth movement of the window.
 * ResetMouseWindow restores the UI, queues a save and clears the selection shared with
 * gameManager.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseWindowRules : MonoBehaviour
{
    /// <summary>
    /// Longest gap in seconds between two header presses that SetDoubleTap still counts as a double
    /// click.
    /// </summary>
    private float timeThreshold = 0.5f;
    private CameraController cameraController;
    private GameManager gameManager;
    private Ray ray;
    /// <summary>
    /// Combined with webviewBorderMask using | in Update, so a single raycast can hit either layer.
    /// </summary>
    private int borderMask;
    private int webviewBorderMask;
    private float lastTapTime;
    private float positionZ;
    /// <summary>
    /// Rate of the camera's edge follow in FixedUpdate: 1 - e^(-3·0.02) ≈ 0.058, so each 0.02 s
    /// step covers about 6% of the remaining distance.
    /// </summary>
    private float decay = 3f;
    public WindowEntity activeWindow;
    public bool isDragging;
    public bool isDoubleClick;
    /// <summary>
    /// Window position minus the cursor's world point at grab time, so the window keeps its grip
    /// point while dragged instead of jumping its centre to the cursor.
    /// </summary>
    private Vector3 dragOffset;
    /// <summary>
    /// Camera position minus the cursor's world point at grab time; FixedUpdate adds the current
    /// cursor point to it to get the camera pan target.
    /// </summary>
    private Vector3 cameraDistance;
    public bool isHeaderHit;
    /// <summary>
    /// Window position at selection or reset; compared on release to tell whether the window
    /// actually moved.
    /// </summary>
    private Vector3 previousPosition;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        borderMask = LayerMask.GetMask("Header");
        webviewBorderMask = LayerMask.GetMask("Webview");
    }

    async void Update()
    {
        // Selection is skipped in full-screen state, but the active-window handling below still
        // runs.
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            // Stored in a field because FixedUpdate reuses this frame's ray for its drag check.
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);
            if (Mouse.current.leftButton.wasReleasedThisFrame) isHeaderHit = false;
            if (Mouse.current.leftButton.wasPressedThisFrame && gameManager.cursorController.isDefaultCursor)
            {
                if (Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, borderMask | webviewBorderMask))
                {
                    // A press on a webview selects the window without arming a header drag.
                    isHeaderHit = hit.collider.tag == "Header";
                    await SetActiveWindow(hit);
                }
                else
                {
                    await ResetMouseWindow();
                }
            }
        }

        if (activeWindow != null)
        {
            // In double-click mode, wheel input feeds the camera's shared scrollVelocity and moves
            // the window in depth instead of dragging it.
            if (isDoubleClick && cameraController.inputState == InputState.Mouse)
            {
                var scroll = cameraController.inputActions.Player.MouseWheel.ReadValue<Vector2>();
                if (Mathf.Abs(scroll.y) > 0.01f)
                {
                    cameraController.scrollVelocity += scroll;
                    cameraController.SetZoomState(scroll.y * -1f);
                }
                if (cameraController.scrollVelocity.sqrMagnitude > 0.001f)
                {
                    // Velocity y times zoom speed times frame time along the window's forward
                    // axis; subtracting it moves targetPosition against forward for positive
                    // velocity, and FixedUpdate eases the rigidbody there.
                    Vector3 movement = activeWindow.transform.forward * cameraController.scrollVelocity.y * gameManager.trackpadUtilities.trackpadZoomSpeed * Time.deltaTime;
                    activeWindow.targetPosition -= movement;
                    // Frame-rate independent decay: with scrollDecay k, the fraction of velocity
                    // left each frame is e^(-k·dt).
                    cameraController.scrollVelocity = Vector2.Lerp(cameraController.scrollVelocity, Vector2.zero, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.deltaTime));
                }
            }
            if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                cameraController.ResetCamera();
                await ResetMouseWindow();
            }
        }
    }

    public async void FixedUpdate()
    {
        // A header drag runs only while the button is held on a window selected through its
        // header, and never in double-click mode.
        if (Mouse.current.leftButton.IsPressed() && activeWindow != null && isHeaderHit && !isDoubleClick)
        {
            // Because && binds tighter than ||, the drag continues when the ray hits the active
            // window's own header or when it hits nothing, leaving hit.collider null; a hit on
            // another window's header stops it.
            if (Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, borderMask)
                && hit.collider.transform.parent.gameObject.GetComponent<WindowEntity>() == activeWindow || hit.collider == null)
            {
                isDragging = true;
                gameManager.cursorController.SetCursorImage(CursorController.CursorState.drag);
                // The cursor is projected onto the plane at the window's current z, so dragging
                // never changes its depth.
                Vector3 currentMouseWorld = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
                
                activeWindow.transform.position = currentMouseWorld + dragOffset;
                activeWindow.targetPosition = activeWindow.transform.position;

                // The pan target keeps the grab-time camera-to-cursor offset in x and y and keeps
                // the camera's current target depth.
                Vector3 zoomOut = cameraDistance + currentMouseWorld;
                Vector3 finalPosition = new Vector3(zoomOut.x, zoomOut.y, cameraController.targetPosition.z);
                // The window counts as at the border when its centre is within 10% of any viewport
                // edge, e.g. viewport x 0.93 > 0.9.
                float edgeThreshold = 0.1f;
                Vector3 windowViewportPosition = cameraController.mainCamera.WorldToViewportPoint(activeWindow.transform.position);
                bool windowAtBorder = windowViewportPosition.x < edgeThreshold || windowViewportPosition.x > 1f - edgeThreshold ||
                                       windowViewportPosition.y < edgeThreshold || windowViewportPosition.y > 1f - edgeThreshold;
                if (windowAtBorder)
                {
                    // The camera eases toward the pan target only while the window is at the
                    // border, so a drag inside the view leaves the camera still.
                    cameraController.targetPosition = Vector3.Lerp(cameraController.targetPosition, finalPosition, 1f - Mathf.Exp(-decay * Time.deltaTime));
                }
                activeWindow.rb.transform.position = cameraController.GetFloorClamp(activeWindow.rb.position, activeWindow.targetPosition);
                activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.transform.position, activeWindow.targetPosition);
            }
        }

        if (isDoubleClick && activeWindow != null)
        {
            // Eases the rigidbody toward the wheel-set targetPosition, e.g. scrollDecay 5 with a
            // 0.02 s step covers 1 - e^(-0.1) ≈ 9.5% of the gap; both the rigidbody and the
            // transform are floor-clamped.
            Vector3 interpolatedTarget = Vector3.Lerp(activeWindow.rb.position, activeWindow.targetPosition, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.fixedDeltaTime));
            activeWindow.rb.MovePosition(cameraController.GetFloorClamp(activeWindow.rb.position, interpolatedTarget));
            activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.transform.position, interpolatedTarget);
        }

        if (!Mouse.current.leftButton.IsPressed() && isDragging && activeWindow != null)
        {
            isDragging = false;
            // previousPosition is refreshed only on select and reset, so this compares against the
            // position at selection.
            if (activeWindow != null && previousPosition != activeWindow.transform.position)
            {
                isHeaderHit = false;
            }
        }
    }

    public async Task SetActiveWindow(RaycastHit? hit = null, WindowEntity windowEntity = null)
    {
        WindowEntity newActiveWindow = windowEntity;
        if (hit != null)
        {
            // Tries three places in turn: a WindowEntity on the collider's parent (header hit),
            // the WebviewController two levels up (webview hit), then the collider's own object.
            newActiveWindow = hit?.collider.transform.parent.gameObject.GetComponent<WindowEntity>()
                ?? hit?.collider.transform.parent.parent.GetComponent<WebviewController>().windowEntity
                ?? hit?.collider.transform.GetComponent<WindowEntity>();
        }
        if (activeWindow != newActiveWindow)
        {
            // The previous window is reset and its save awaited before the selection switches.
            if (activeWindow != null) await ResetMouseWindow();
            activeWindow = newActiveWindow;
            previousPosition = activeWindow.transform.position;
            gameManager.activeWindow = activeWindow;
            activeWindow.headerEntity.headerUi.SetHeaderColor(true);
        }
        // Only a fresh press with no double click pending counts; once set, isDoubleClick stays on
        // until ResetMouseWindow clears it.
        if (Mouse.current.leftButton.wasPressedThisFrame && activeWindow != null && !isDoubleClick) SetDoubleTap();
        if (isDoubleClick)
        {
            // Entering depth mode turns off webview input and clears the drag flags, so
            // FixedUpdate's drag branch stays off.
            activeWindow.webviewController.SetWebviewActive(false);
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            isHeaderHit = false;
            isDragging = false;
            return;
        }
        // Local z is recorded only when the window's parent carries the same tag as its workspace.
        if (activeWindow.transform.parent.CompareTag(activeWindow.workspaceEntity.tag))
        {
            positionZ = activeWindow.transform.localPosition.z;
        }
        activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();
        Vector3 mouseWorld = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
        // E.g. window at (4,2,z) and cursor at (3,1,z) give offset (1,1,0), which FixedUpdate adds
        // to each new cursor point.
        dragOffset = activeWindow.transform.position - mouseWorld;
        cameraDistance = cameraController.transform.position - WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
    }

    /// <summary>
    /// Does nothing when no window is selected, so repeated calls have no effect.
    /// </summary>
    public async Task ResetMouseWindow()
    {
        if (activeWindow != null)
        {
            activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
            // Leaving full-screen state lets Update resume selecting on the next frame.
            gameManager.controlHeaderState.isFullScreen = false;
            activeWindow.webviewController.SetWebviewActive(false);
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            activeWindow.headerEntity.headerUi.SetHeaderColor(false);
            // Rebuilds the settings with the first workspace's Id, null settings and an empty url,
            // then awaits the queued save before clearing local state.
            activeWindow.SetWindowSettings(activeWindow, gameManager.initHttp.workspaces[0].Id, windowSettings: null, url: "");
            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow, true);
            previousPosition = activeWindow.transform.position;
            isDoubleClick = false;
            isDragging = false;
            // The selection is cleared last, so activeWindow stays valid throughout the awaited
            // save.
            activeWindow = null;
            gameManager.activeWindow = null;
        }
    }

    /// <summary>
    /// Counts only header presses: a press 0.3 s after the last sets isDoubleClick and one 0.8 s
    /// after clears it; lastTapTime is updated either way.
    /// </summary>
    private void SetDoubleTap()
    {
        if (isHeaderHit)
        {
            float timeSinceLastTap = Time.time - lastTapTime;
            isDoubleClick = timeSinceLastTap <= timeThreshold;
            lastTapTime = Time.time;
        }
    }
}
