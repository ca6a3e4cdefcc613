/*
 * Component that holds one Vector3, lastCameraPosition, and has no behaviour.
 */
using UnityEngine;

public class WorkspaceEntity : MonoBehaviour
{
    public Vector3 lastCameraPosition;
}
