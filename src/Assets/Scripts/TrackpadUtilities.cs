/*
 * Each frame it reads pan and pinch from the trackpad plugin. Pan deltas are replaced every frame,
 * and pinch adds to a running zoom total. CameraController compares that total with its own last
 * value to turn pinch into camera motion through GetTargetPosition.
 */
using System.Collections;
using TrackpadPlugin;
using UnityEngine;

public class TrackpadUtilities : MonoBehaviour
{
    public float panDeltaX;
    public float panDeltaY;
    public float zoom;
    public float trackpadZoomSpeed = 10f;
    private GameManager gameManager;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        Trackpad.Start();
    }

    void Update()
    {
        var (panX, panY, pinch) = Trackpad.Read();
        panDeltaX = panX;
        panDeltaY = panY;
        // Zoom only accumulates; readers track the change since their last value.
        zoom += pinch;
    }

    /// <summary>
    /// Run as a coroutine, it waits delay seconds and then starts or stops the plugin.
    /// </summary>
    public IEnumerator SetTrackpadPluginRunningState(bool isRunning, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (isRunning) Trackpad.Start();
        else Trackpad.Stop();
    }

    public Vector3 GetTargetPosition(bool isPan, float lastZoom, GameObject target)
    {
        if (isPan)
        {
            // The pan path scales by the panSpeed from TrackpadWindowRules and the frame time,
            // then adds the result to the target's position.
            Vector3 pan = new Vector3(panDeltaX, panDeltaY, 0f) * gameManager.trackpadWindowRules.panSpeed * Time.deltaTime;
            return target.transform.position + pan;
        }
        // The zoom path returns only a z offset: zoom up 0.5 from lastZoom gives z 5 at speed 10.
        return new Vector3(0f, 0f, (zoom - lastZoom) * trackpadZoomSpeed);
    }
}
