/*
 * Places this portal camera each frame at portal plus the player camera's offset from otherPortal,
 * less the linked workspace's stored lastCameraPosition.
 */
using UnityEngine;

public class PortalCamera : MonoBehaviour
{
    private Transform playerCamera;

    public Transform portal;
    public Transform otherPortal;
    Vector3 test = new Vector3(0, 1500, 0);

    [SerializeField]
    private PortalEntity portalEntity;

    private void Start()
    {
        Transform playerObj = GameObject.FindGameObjectWithTag("Player").transform;
        // The player camera is taken as the first child of the Player-tagged object.
        playerCamera = playerObj.GetChild(0).transform;
    }

    private void Update()
    {
        Vector3 portalOffset = playerCamera.position - otherPortal.position - portalEntity.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition ;
        transform.position = portal.position + portalOffset;
    }
}
