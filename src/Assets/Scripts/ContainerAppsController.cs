/*
 * Launches app windows from a panel of buttons. On Awake, ContainerAppsController finds the
 * GameManager and collects its child ButtonAppsEntity components. SetButtons fills in their app
 * id, name and URL. A click then asks the GameManager's window instantiator to open that app under
 * a fresh GUID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class ButtonAppsEntity : MonoBehaviour
{
    public string appId;
    public string appName;
    public string url;
    public Button button;
    public ContainerAppsController containerAppsController;

    private void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
        containerAppsController = GetComponentInParent<ContainerAppsController>();
    }

    public void OnClick()
    {
        // URLs containing localhost:4004 open at three times unit scale; every other URL opens at
        // unit scale.
        Vector3 appSize = url.Contains("localhost:4004") ? new Vector3(3, 3, 3) : Vector3.one;
        containerAppsController.gameManager.instantiateWindowController.InstantiateApp(System.Guid.NewGuid().ToString(), appId, appName, url, scale: appSize);
    }
}
public class ContainerAppsController : MonoBehaviour
{
    public GameManager gameManager;
    public List<ButtonAppsEntity> buttons;

    private void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        buttons = GetComponentsInChildren<ButtonAppsEntity>().ToList();
    }

    public void SetButtons(string appId, string appName, string appUrl)
    {
        Debug.Log("Setting button for App Name: " + appName + " with App ID: " + appId);
        foreach (var button in buttons)
        {
            // This is a substring match on the button's GameObject name, so one call can fill
            // several buttons, and a name with no match changes none.
            if (appName.Contains(button.name))
            {
                button.appId = appId;
                button.appName = appName;
                button.url = appUrl;
            }
        }
    }
}
