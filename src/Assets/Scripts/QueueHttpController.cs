/*
 * Runs save and workspace-refresh calls one at a time by placing each as a deferred task in a
 * first-in, first-out queue. A caller that finds the queue idle runs ProcessQueue itself and
 * awaits the whole backlog, including requests added during that run. Callers arriving while it
 * runs return at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class QueueHttpController : MonoBehaviour
{
    private PersistencyManager persistencyManager;
    private readonly Queue<Func<Task>> _requestQueue = new Queue<Func<Task>>();
    public InitHttp initHttp;
    public bool _isProcessing = false;

    private void Awake()
    {
        persistencyManager = GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
    }

    // Queue save request
    public async Task QueueSaveRequest(WindowEntity windowEntity, bool isInstantiated = true, bool deleteSettings = false, string workspaceId = "", int forceWorkspaceId = -1, bool isClosing = false)
    {
        // The lambda reads windowSettings when it runs, not when it is queued, so it sends the
        // window's latest values; the workspace id always comes from the first workspace.
        _requestQueue.Enqueue(() => persistencyManager.saveWindowController.UpdateApp(
            isInstantiated,
            initHttp.workspaces[0].Id,
            windowEntity.windowSettings.guid,
            windowEntity.windowSettings.appId,
            windowEntity.windowSettings.title,
            windowEntity.windowSettings.position,
            windowEntity.windowSettings.scale,
            windowEntity.windowSettings.contentResolution,
            windowEntity.windowSettings.url,
            deleteSettings,
            forceWorkspaceId
        ));

        if (!_isProcessing)
        {
            await ProcessQueue();
        }
    }

    public async Task QueueGetWorkspaceRequest()
    {
        Debug.LogError("Queued Get Workspace Request");
        _requestQueue.Enqueue(() => TelemetryHelper.GetAllWorkspace(initHttp.ExecuteGetAllWorkspaceAsync, false));

        if (!_isProcessing)
        {
            await ProcessQueue();
        }
    }

    private async Task ProcessQueue()
    {
        // This flag makes each request finish before the next starts, so two saves of the same
        // window cannot overlap.
        _isProcessing = true;

        while (_requestQueue.Count > 0)
        {
            var currentRequest = _requestQueue.Dequeue();
            await currentRequest();
        }

        _isProcessing = false;
    }
}
