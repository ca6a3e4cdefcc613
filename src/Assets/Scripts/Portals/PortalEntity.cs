/*
 * Holds the references one portal shares: camera, renderer, colliders and the two workspaces it
 * links.
 */
using UnityEngine;

public class PortalEntity : MonoBehaviour
{
    public Camera portalCamera;
    public MeshRenderer portalRenderer;
    public GameObject portalEnterCollider;
    public GameObject portalExitCollider;
    public GameObject portalWorkspace;
    public GameObject previousWorkspace;
}
