/*
 * Each frame it reads the mouse wheel and the trackpad, records which device was used last, and
 * turns wheel velocity or pinch change into a target position. The transform then eases toward
 * that target. While a window is held by double click or double tap, new zoom input is ignored but
 * easing goes on. Start takes the GameManager after all Awakes have run, so its trackpad and
 * window-rule references are set.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public Camera mainCamera;
    /// <summary>
    /// Switches to whichever device last gave input above its threshold.
    /// </summary>
    public InputState inputState = InputState.Mouse;
    public ZoomState zoomState;
    public InputSystem_Actions inputActions;
    public Vector2 scrollVelocity;
    public float scrollSpeed = 10f;
    public float scrollDecay = 5f;
    public float moveSpeed = 10f;
    public float floorHeight = -50f;
    public Vector3 targetPosition;
    /// <summary>
    /// The trackpad's cumulative zoom at the last applied step; the difference from the current
    /// value is the pinch since then.
    /// </summary>
    public float lastZoom;
    private GameManager gameManager;

    void Awake()
    {
        mainCamera = transform.GetChild(0).GetComponent<Camera>();
        inputActions = new InputSystem_Actions();
        inputActions.Enable();
        targetPosition = transform.position;
    }

    void Start()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
    }

    void Update()
    {
        TrackpadUtilities trackpad = gameManager.trackpadUtilities;
        Vector2 scroll = inputActions.Player.MouseWheel.ReadValue<Vector2>();
        if (Mathf.Abs(scroll.y) > 0.01f)
        {
            inputState = InputState.Mouse;
        }
        // A pan above 1 in either axis, or any zoom change, counts as trackpad use.
        if (Mathf.Abs(trackpad.panDeltaX) > 1f || Mathf.Abs(trackpad.panDeltaY) > 1f || trackpad.zoom != lastZoom)
        {
            inputState = InputState.Trackpad;
        }

        bool isWindowHeld = (gameManager.mouseWindowRules.activeWindow != null && gameManager.mouseWindowRules.isDoubleClick)
            || (gameManager.trackpadWindowRules.activeWindow != null && gameManager.trackpadWindowRules.isDoubleTap);
        if (!isWindowHeld)
        {
            if (Mathf.Abs(scroll.y) > 0.01f)
            {
                scrollVelocity += scroll;
                // Wheel up (positive y) becomes a negative direction, which SetZoomState reads as
                // ZoomIn.
                SetZoomState(scroll.y * -1f);
            }
            if (trackpad.zoom != lastZoom)
            {
                // A pinch that raised zoom gives a negative value here, so it also reads as
                // ZoomIn.
                SetZoomState(lastZoom - trackpad.zoom);
                // Uses the old lastZoom to get the z offset, so lastZoom must be updated only
                // afterwards.
                targetPosition = GetFloorClamp(targetPosition, targetPosition + trackpad.GetTargetPosition(false, lastZoom, gameObject));
                lastZoom = trackpad.zoom;
            }
            if (scrollVelocity.sqrMagnitude > 0.001f)
            {
                targetPosition = GetFloorClamp(targetPosition, targetPosition + transform.forward * scrollVelocity.y * scrollSpeed * Time.deltaTime);
                // Exponential decay: with scrollDecay 5 at 1/60 s, about 8% of the velocity is
                // removed each frame.
                scrollVelocity = Vector2.Lerp(scrollVelocity, Vector2.zero, 1f - Mathf.Exp(-scrollDecay * Time.deltaTime));
            }
        }

        // With moveSpeed 10 at 1/60 s, each frame closes about 15% of the gap to the target,
        // independent of frame rate.
        transform.position = Vector3.Lerp(transform.position, targetPosition, 1f - Mathf.Exp(-moveSpeed * Time.deltaTime));
    }

    /// <summary>
    /// A direction of zero leaves the zoom state as it was.
    /// </summary>
    public void SetZoomState(float direction)
    {
        if (direction < 0f) zoomState = ZoomState.ZoomIn;
        else if (direction > 0f) zoomState = ZoomState.ZoomOut;
    }

    public void ResetCamera()
    {
        scrollVelocity = Vector2.zero;
        // Aiming at the current position stops any remaining drift.
        targetPosition = transform.position;
    }

    public Vector3 GetFloorClamp(Vector3 currentPosition, Vector3 targetPosition)
    {
        // Only y is clamped, to at least floorHeight (-50); x and z are taken from the target
        // unchanged.
        return new Vector3(targetPosition.x, Mathf.Max(targetPosition.y, floorHeight), targetPosition.z);
    }

    public void TeleportTo(Vector3 position)
    {
        transform.position = position;
        // Setting the target too keeps the easing from pulling the camera back.
        targetPosition = position;
    }
}
