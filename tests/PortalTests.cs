/*
 * Drives mouse-wheel zooming to check travel between workspaces through a portal. Each test loads
 * the scene and scrolls with ZoomUntil. It then reads the camera position and the workspace
 * controller's current workspace. The first test goes in through the portal and back out, checking
 * the portal camera, its render texture, and that destroying the portal releases that texture. The
 * second test starts the camera on the wrong side of each crossing and checks that it stays in its
 * workspace.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PortalTests : SceneTest
{
    public PortalTests(BackendFixture backend) : base(backend) { }

    CameraController Camera => scene.gameManager.cameraController;
    GameObject Current => scene.gameManager.workspaceController.currentWorkspace;

    /// <summary>
    /// Scrolls at most 12 times and checks done before each scroll, letting 0.7 s of frames run
    /// after it, so a condition that is never met ends the loop instead of hanging; callers assert
    /// the outcome themselves.
    /// </summary>
    void ZoomUntil(float wheel, System.Func<bool> done)
    {
        for (int i = 0; i < 12 && !done(); i++)
        {
            Mouse.current.scroll.Set(new Vector2(0, wheel));
            Frames(0.7f);
        }
    }

    [Fact]
    public void Zooming_through_the_portal_enters_its_workspace_and_zooming_out_through_the_exit_comes_back()
    {
        Load();
        Frames(0.2f);
        Assert.Same(scene.mainWorkspace, Current);

        ZoomUntil(5, () => Current == scene.portalWorkspace);
        Assert.Same(scene.portalWorkspace, Current);
        Assert.InRange(Camera.transform.position.y, 1999f, 2001f);
        var entity = scene.portal.GetComponent<PortalEntity>();
        Frames(0.1f);
        // The portal camera must sit at the portal workspace's position plus this offset, which is
        // the main camera's offset from the portal minus the stored lastCameraPosition, to within
        // 0.01.
        var offset = Camera.mainCamera.transform.position - scene.portal.transform.position - scene.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition;
        Assert.True(Vector3.Distance(scene.portalWorkspace.transform.position + offset, entity.portalCamera.transform.position) < 0.01f);
        var texture = (RenderTexture)entity.portalRenderer.materials[0].mainTexture;
        Assert.Same(entity.portalCamera.targetTexture, texture);
        Assert.Equal((1920, 1080), (texture.width, texture.height));

        ZoomUntil(-5, () => Current == scene.mainWorkspace);
        Assert.Same(scene.mainWorkspace, Current);
        Assert.InRange(Camera.transform.position.y, -1f, 1f);
        Assert.True(Camera.transform.position.z < 50f);
        // Leaving the portal workspace resets its stored camera position to zero.
        Assert.Equal(Vector3.zero, scene.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition);
        UnityEngine.Object.Destroy(scene.portal);
        Step();
        // Destroying the portal must free its render texture; Unity's == reports a destroyed
        // object as null.
        Assert.True(texture == null);
    }

    [Fact]
    public void Zooming_out_through_the_entry_or_in_through_the_exit_teleports_nothing()
    {
        Load();
        Frames(0.2f);
        // Z 70 is beyond the exit crossing, so zooming out from here must leave y near 0 rather
        // than jump to the portal workspace.
        Camera.TeleportTo(new Vector3(0, 0, 70));
        ZoomUntil(-5, () => Camera.transform.position.z < 50f);
        Assert.InRange(Camera.transform.position.y, -1f, 1f);
        Assert.True(Camera.transform.position.z < 50f);

        // Y 2000 is the portal workspace height asserted earlier, so zooming in from here must
        // keep the camera there.
        Camera.TeleportTo(new Vector3(0, 2000, -30));
        ZoomUntil(5, () => Camera.transform.position.z > 0f);
        Assert.InRange(Camera.transform.position.y, 1999f, 2001f);
        Assert.True(Camera.transform.position.z > 0f);
    }
}
