/*
 * Keeps, for each workspace GameObject, a list of the window titles handed to SaveTitle. Each list
 * is created on first use and appended in call order, with duplicates kept. A window without a
 * workspace entity is filed under currentWorkspace, which Awake reads from an
 * InstantiateWindowController on the same object.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkspaceController : MonoBehaviour
{
    public GameObject currentWorkspace;
    public Dictionary<GameObject, List<string>> closedWindowTitles = new Dictionary<GameObject, List<string>>();

    void Awake()
    {
        currentWorkspace = GetComponent<InstantiateWindowController>().mainWorkspace;
    }

    public void SaveTitle(string title, WindowEntity windowEntity)
    {
        GameObject workspace = windowEntity.workspaceEntity != null ? windowEntity.workspaceEntity.gameObject : currentWorkspace;
        if (!closedWindowTitles.ContainsKey(workspace))
        {
            closedWindowTitles[workspace] = new List<string>();
        }
        closedWindowTitles[workspace].Add(title);
        Debug.Log($"Saved title {title} of {windowEntity.name} for workspace {workspace.name}");
    }
}
