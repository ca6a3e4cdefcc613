/*
 * Styles and wires a window header. It saves a renamed title, tints the header background, and
 * hides the controls on action and portfolio windows.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeaderUi : MonoBehaviour
{
    public HeaderEntity headerEntity;
    public const string HEADER_ENABLED = "#EBEBEB";
    public const string HEADER_DISABLED = "#F7F7F7";
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    public async void Start()
    {
        // The end-edit listener is added only for windows tagged "Window".
        if (headerEntity.controlWindowUi.windowEntity.CompareTag("Window"))
        {
            headerEntity.title.onEndEdit.AddListener(async (input) =>
            {

                // An unchanged title triggers no save. Otherwise the settings are rebuilt against
                // the first workspace's id before the window is queued for saving.
                if (input != headerEntity.controlWindowUi.windowEntity.windowSettings.title)
                {
                    headerEntity.controlWindowUi.windowEntity.SetWindowSettings(headerEntity.controlWindowUi.windowEntity, headerEntity.controlWindowUi.windowEntity.gameManager.initHttp.workspaces[0].Id, "", "", null, "");
                    await headerEntity.controlWindowUi.windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(headerEntity.controlWindowUi.windowEntity);
                }
            });
        }

    }

    public void SetHeaderColor(bool isEnable)
    {
        string colorCode = isEnable ? HEADER_ENABLED : HEADER_DISABLED;

        Color color;
        // The code is parsed as an HTML hex colour, falling back to white if parsing fails.
        headerEntity.headerImage.color = ColorUtility.TryParseHtmlString(colorCode, out color) ? color : Color.white;
    }
    public void DisableControlWindowEvents(WindowEntity windowEntity)
    {
        // Other windows keep their buttons and their editable title.
        if (windowEntity.isActionWindow || windowEntity.isPortfolio)
        {
            foreach (Button button in windowEntity.controlWindow.controlWindowUi.buttons)
            {
                button.gameObject.SetActive(false);
            }
            windowEntity.headerEntity.title.interactable = false;
        }
    }
}
