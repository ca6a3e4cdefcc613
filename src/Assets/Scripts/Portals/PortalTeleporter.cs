/*
 * Runs on a portal's enter or exit collider and moves the player between workspaces. Trigger
 * events track overlap and set currentWorkspace; Update waits until the overlapping player is
 * behind the collider, then teleports. Zooming out through the exit collider returns to
 * previousWorkspace, and zooming in through the enter collider goes to portalWorkspace. Each
 * workspace's lastCameraPosition carries the camera offset across the crossing.
 */
using UnityEngine;

public class PortalTeleporter : MonoBehaviour
{
    public PortalEntity portalEntity;
    private WorkspaceController workspaceController;
    private Transform player;
    public Transform reciever;
    private bool playerIsOverlapping;
    private CameraController cameraController;

    private void Awake()
    {
        workspaceController = FindFirstObjectByType<WorkspaceController>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        cameraController = player.GetComponent<CameraController>();
    }

    private void Update()
    {
        if (!playerIsOverlapping) return;

        Vector3 portalToPlayer = player.position - transform.position;
        // A negative dot product means the player has crossed behind the collider's up axis, e.g.
        // up (0,1,0) with offset (0,-2,0) gives -2.
        if (Vector3.Dot(transform.up, portalToPlayer) < 0f)
        {
            if (cameraController.zoomState == ZoomState.ZoomOut && gameObject == portalEntity.portalExitCollider)
            {
                HandleZoomOut();
            }
            else if (cameraController.zoomState == ZoomState.ZoomIn && gameObject == portalEntity.portalEnterCollider)
            {
                HandleZoomIn(portalToPlayer);   
            }

            // Overlap is cleared after any crossing, so a single pass teleports at most once.
            playerIsOverlapping = false;
        }
    }

    private void HandleZoomOut()
    {
        // Stores the portal workspace position minus the camera target in x and y, with z zero, on
        // the current workspace.
        workspaceController.currentWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition = new Vector3(portalEntity.portalWorkspace.transform.position.x - cameraController.targetPosition.x, portalEntity.portalWorkspace.transform.position.y - cameraController.targetPosition.y, 0);
        workspaceController.currentWorkspace = portalEntity.previousWorkspace;
        cameraController.TeleportTo(reciever.position);
        player.position = reciever.position;
    }

    private void HandleZoomIn(Vector3 portalToPlayer)
    {
        Vector3 portalCameraPosition = portalEntity.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition;
        // A NaN offset falls back to zero, so the teleport lands at the receiver plus the player's
        // offset.
        if (float.IsNaN(portalCameraPosition.x) || float.IsNaN(portalCameraPosition.y))
        {
            portalCameraPosition = Vector3.zero;
        }
        workspaceController.currentWorkspace = portalEntity.portalWorkspace;
        // Keeps the player's offset from the portal, then subtracts the stored camera offset in x
        // and y.
        Vector3 recieverPosition = reciever.position + portalToPlayer - new Vector3(portalCameraPosition.x, portalCameraPosition.y, 0);
        cameraController.TeleportTo(recieverPosition);
        player.position = recieverPosition;
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = true;
            if (cameraController.zoomState == ZoomState.ZoomIn)
            {
                workspaceController.currentWorkspace = portalEntity.portalWorkspace;
            }
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = false;
            if (cameraController.zoomState == ZoomState.ZoomOut)
            {
                workspaceController.currentWorkspace = portalEntity.previousWorkspace;
            }
        }
    }
}
