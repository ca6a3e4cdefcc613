/*
 * Keeps a window's parts consistent after its scale changes: header children keep their own size,
 * the top border follows the header's top edge, and the web content resolution follows the
 * window's aspect ratio.
 */
using UnityEngine;

public class WindowResizing : MonoBehaviour
{
    public WindowEntity windowEntity;

    public void SetHeaderChildSize(WindowEntity windowEntity)
    {
        Vector3 scale = windowEntity.transform.localScale;
        foreach (Transform child in windowEntity.headerEntity.transform)
        {
            // Inverse scale cancels the window's: at window scale (2, 1, 1) children get (0.5, 1,
            // 1).
            child.localScale = new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);
        }
    }

    public void SetBorderTopPosition(WindowEntity windowEntity)
    {
        Transform header = windowEntity.headerEntity.transform;
        Transform topBorder = windowEntity.borders[0].transform;
        // Header centre plus half its scaled height: a header at 5, 1 high and scale 1, gives 5.5.
        float headerTop = header.localPosition.y + windowEntity.headerCollider.size.y * header.localScale.y / 2f;
        topBorder.localPosition = new Vector3(topBorder.localPosition.x, headerTop, topBorder.localPosition.z);
    }

    public void ResizeContentResolution(WindowEntity windowEntity)
    {
        WebviewController webviewController = windowEntity.webviewController;
        Vector3 scale = windowEntity.transform.localScale;
        int height = webviewController.contentResolution[1];
        // Height is kept and width follows the aspect ratio, rounded to nearest: 1600×900 at scale
        // (2, 1) gives 3200×900.
        int width = Mathf.FloorToInt(webviewController.contentResolution[0] * scale.x / scale.y + 0.5f);

        webviewController.contentResolution = new[] { width, height };
        webviewController.webViewPrefab.WebView.Resize(width, height);
    }
}
