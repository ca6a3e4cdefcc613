/*
 * Each frame, casts a ray from the mouse against the ControlWindow layer to set a window's header
 * buttons. A hover shows hover buttons and remembers that window. When the ray leaves it, the
 * window shows selected buttons while trackpad or mouse rules hold an active window; otherwise it
 * shows default buttons and the window is forgotten.
 */
using UnityEngine;

public class ControlHeaderState: MonoBehaviour {
    CameraController cameraController;
    GameManager gameManager;
    Ray ray;
    private int controlBorderMask;
    public WindowEntity currentWindowEntity;
    public bool isFullScreen;
    void Awake() {

        // Expects GameManager on this same GameObject and a CameraController on the object tagged
        // Player.
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();

        controlBorderMask = LayerMask.GetMask(new string[] {"ControlWindow"});
    }

    void Update() {
        ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, controlBorderMask)) {
            var controlWindow = hit.collider.GetComponent<ControlWindow>();

            if (currentWindowEntity != controlWindow.windowEntity) {
                currentWindowEntity = controlWindow.windowEntity;
            }

            if (controlWindow != null && controlWindow.controlWindowUi.controlWindowState != ControlWindowState.Hovered) {
                controlWindow.controlWindowUi.SetHoverButtons();
            }
        } else {

            if (currentWindowEntity != null) {
                if (gameManager.activeWindow != null) {
                    // While a rule holds a window, the window stays remembered, so this branch
                    // repeats every frame until the ray hits a window or the rules let go.
                    if (gameManager.trackpadWindowRules.activeWindow != null || gameManager.mouseWindowRules.activeWindow != null) {
                        currentWindowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
                    } else {
                        currentWindowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
                        currentWindowEntity = null;
                    }
                } else {
                    currentWindowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
                    currentWindowEntity = null;
                }
            }

        }
    }

}
