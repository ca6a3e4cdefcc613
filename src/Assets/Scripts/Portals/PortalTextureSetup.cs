/*
 * In Start, releases any existing target texture, renders the portal camera into a new
 * screen-sized RenderTexture with a 24-bit depth buffer, and shows it on the first material of the
 * portal renderer.
 */
using UnityEngine;

public class PortalTextureSetup : MonoBehaviour
{
    PortalEntity portalEntity;
    private Camera portalCamera;
    private MeshRenderer rendererPlane;
    private RenderTexture renderTexture;

    private void Awake()
    {
        portalEntity = GetComponent<PortalEntity>();
        portalCamera = portalEntity.portalCamera;
        rendererPlane = portalEntity.portalRenderer.GetComponent<MeshRenderer>();
    }

    private void Start()
    {
        if (portalCamera.targetTexture != null)
        {
            portalCamera.targetTexture.Release();
        }
        portalCamera.targetTexture = renderTexture = new RenderTexture(Display.main.systemWidth, Display.main.systemHeight, 24);
        rendererPlane.materials[0].mainTexture = portalCamera.targetTexture;
    }

    private void OnDestroy()
    {
        // The created texture is destroyed together with this component.
        Destroy(renderTexture);
    }
}
