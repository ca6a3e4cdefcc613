/*
 * Keeps one WebSocket connection to a server and retries with doubling delays until it connects.
 * Once connected, a background loop rebuilds each text message, parses it as a JSON-RPC
 * notification and routes it either to splash screen progress or to window actions. The receive
 * loop runs off Unity's main thread, so window work is queued onto UnityMainThreadDispatcher.
 * Sending, receive errors and reconnects share one client, server URI and cancellation source, and
 * _isConnecting makes an overlapping ConnectAsync return early. Disconnect cancels that source,
 * which stops retries and reconnects until the next ConnectAsync creates a fresh source.
 */
using UnityEngine;
using System.Net.WebSockets;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

public class WebSocketClient : MonoBehaviour
{
    public GameManager gameManager;
    /// <summary>
    /// When false, neither SendMessageAsync nor the receive loop's error handlers reconnect.
    /// ConnectAsync's own retry loop ignores it.
    /// </summary>
    private bool _autoReconnect = true;
    private ClientWebSocket _client;
    private Uri _serverUri;
    private CancellationTokenSource _cts;
    private InitHttp initHttp;
    /// <summary>
    /// Retry delays are in milliseconds: the wait doubles from _baseDelay and is capped at
    /// _maxDelay.
    /// </summary>
    private int _baseDelay = 1000;
    private int _maxDelay = 30000;
    /// <summary>
    /// Stays set for the whole of ConnectAsync, retry waits included, so a second call during that
    /// time returns at once without connecting.
    /// </summary>
    private bool _isConnecting = false;

    void Awake()
    {
        // Touches the dispatcher here, on the main thread, so its first use does not come from the
        // receive loop's worker thread.
        UnityMainThreadDispatcher.Instance();
    }

    /// <summary>
    /// Connects to serverAddress and keeps retrying until it succeeds or _cts is cancelled, then
    /// starts the receive loop. The returned task completes only after that, so a caller that
    /// awaits it waits through every retry.
    /// </summary>
    public async Task ConnectAsync(string serverAddress)
    {
        if (_isConnecting)
        {
            Debug.Log("Connection attempt already in progress. Skipping.");
            return;
        }

        _isConnecting = true;
        _serverUri = new Uri(serverAddress);

        // Initialize a new WebSocket client if null or previous one was closed/aborted
        if (_client == null || _client.State == WebSocketState.Closed || _client.State == WebSocketState.Aborted)
        {
            // A ClientWebSocket cannot be connected again once it is closed or aborted, so those
            // states get a fresh instance. Open returns early, and any other state, such as
            // Connecting, falls through and reuses the current instance.
            _client = new ClientWebSocket();
            Debug.Log("Created new WebSocket client instance.");
        }
        else if (_client.State == WebSocketState.Open)
        {
            Debug.Log("WebSocket is already connected.");
            _isConnecting = false;
            return;
        }

        // Initialize new cancellation token source if needed
        if (_cts == null || _cts.IsCancellationRequested)
        {
            // A cancelled source is replaced, so a call made after Disconnect can connect again. A
            // source that is not cancelled is reused, so a later Disconnect still reaches this
            // loop.
            _cts = new CancellationTokenSource();
        }

        // Track current retry delay
        int currentDelay = _baseDelay;
        bool connected = false;

        // Ends on success, or when Disconnect cancels _cts, whether that happens during the
        // connect or is checked after a failure.
        while (!connected && !_cts.IsCancellationRequested)
        {
            try
            {
                await _client.ConnectAsync(_serverUri, _cts.Token);
                Debug.Log("WebSocket connected successfully.");
                // The receive loop starts fire-and-forget on the thread pool. It handles its own
                // failures and may call back into ConnectAsync.
                connected = true;

                // Start receiving messages
                _ = Task.Run(async () => await ReceiveMessagesAsync());
            }
            catch (Exception ex)
            {
                // Cancellation ends retrying here. A cancellation that arrives during the wait
                // below is caught by the loop condition instead.
                if (_cts.IsCancellationRequested) break;

                // Use double the delay for next attempt
                currentDelay = Math.Min(_maxDelay, currentDelay * 2);
                // The delay doubles before the first wait, so waits run 2, 4, 8 and 16 s and then
                // stay at 30 s (16000 doubled is 32000, capped to 30000). The log uses integer
                // division, so 2000 prints as 2.
                Debug.Log($"WebSocket connection failed: {ex.Message}");
                Debug.Log($"Retrying in {currentDelay / 1000} seconds...");
                
                // Dispose current client and create a new one for retry
                if (_client.State == WebSocketState.Aborted || _client.State == WebSocketState.Closed)
                {
                    // A failed connect leaves the instance unusable, so it is disposed and
                    // replaced before the next attempt. Any other state keeps the same instance.
                    _client.Dispose();
                    _client = new ClientWebSocket();
                    Debug.Log("Recreated WebSocket client after failure.");
                }
                
                // Task.Delay gets no token here, so a Disconnect during this wait takes effect
                // only once the wait ends.
                await Task.Delay(currentDelay);
            }
        }

        _isConnecting = false;
    }

    /// <summary>
    /// Sends message as a single UTF-8 text frame. If the socket isn't open, it may reconnect and
    /// resend once. If the socket is still not open after that, or auto-reconnect is off, the
    /// message is dropped after logging. Exceptions from sending or reconnecting are logged and
    /// rethrown to the caller.
    /// </summary>
    public async Task SendMessageAsync(string message)
    {
        try
        {
            if (_client != null && _client.State == WebSocketState.Open)
            {
                var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                await _client.SendAsync(buffer, WebSocketMessageType.Text, true, _cts.Token);
            }
            else
            {
                Debug.LogError("WebSocket is not connected.");
                
                // Track WebSocket not connected error
                try {
                    Debug.LogWarning("WebSocketNotConnected: Attempted to send message when WebSocket is not connected");
                } catch (Exception trackEx) {
                    Debug.LogError($"Failed to track WebSocket not connected error: {trackEx.Message}");
                }
                
                // Attempt to reconnect if enabled
                if (_autoReconnect && _serverUri != null)
                {
                    Debug.Log("Attempting to reconnect before sending message...");
                    // Returns at once if another connect is already in progress. In that case the
                    // check below may find the socket not open, and the message is dropped.
                    await ConnectAsync(_serverUri.ToString());
                    
                    // Try sending the message again after reconnection
                    if (_client != null && _client.State == WebSocketState.Open)
                    {
                        var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                        await _client.SendAsync(buffer, WebSocketMessageType.Text, true, _cts.Token);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            try {
                Debug.LogWarning($"{ex}: Error sending WebSocket message");
            } catch (Exception trackEx) {
                Debug.LogError($"Failed to track WebSocket send error: {trackEx.Message}");
            }
            throw;
        }
    }

    /// <summary>
    /// Reads frames while the socket is open and appends each to a stream until EndOfMessage, then
    /// handles the whole message. An exception from ReceiveAsync ends this loop; when a reconnect
    /// succeeds, ConnectAsync starts a replacement loop.
    /// </summary>
    private async Task ReceiveMessagesAsync()
    {
        // Each read returns at most 1024 bytes, so a 2500-byte message takes at least three reads
        // (1024, 1024, 452) before it is decoded.
        var buffer = new ArraySegment<byte>(new byte[1024]);
        var received = new System.IO.MemoryStream();

        // A received Close frame moves the state off Open, which ends the loop.
        while (_client != null && _client.State == WebSocketState.Open)
        {
            try
            {
                var result = await _client.ReceiveAsync(buffer, _cts.Token);

                // A message longer than the buffer comes in several fragments
                received.Write(buffer.Array, 0, result.Count);
                // Partial fragments stay in the stream and only a complete message is decoded, so
                // a UTF-8 character split across two reads still decodes correctly.
                if (!result.EndOfMessage) continue;
                var bytes = received.ToArray();
                // Resetting the length reuses the stream for the next message without mixing in
                // old bytes.
                received.SetLength(0);

                // Binary messages are buffered like text ones and then discarded.
                if (result.MessageType == WebSocketMessageType.Text)
                {
                    var message = Encoding.UTF8.GetString(bytes);
                    try
                    {
                        Debug.Log("Deserialized message: " + message);
                        // A payload of JSON null deserializes to null, so the Method access throws
                        // and lands in the general catch below.
                        var response = JsonSerializer.Deserialize<JsonRpcWebsocketResponse>(message);
                        // Only download_progress goes to the splash screen. Every other method, or
                        // a missing one, is treated as a window action.
                        if (response.Method == "download_progress") {
                            HandleDownloadProgress(response);
                        } else {
                            HandleHttpResponse(response);
                        }
                    }
                    catch (JsonException jsonEx)
                    {
                        // Malformed JSON is logged and skipped, and the loop keeps reading.
                        Debug.LogError("Deserialization error: " + jsonEx.Message);
                        
                        // Track JSON deserialization error
                        try {
                            Debug.LogWarning($"{jsonEx}: WebSocket JSON deserialization error");
                        } catch (Exception trackEx) {
                            Debug.LogError($"Failed to track JSON deserialization error: {trackEx.Message}");
                        }
                    }
                    catch (Exception handleEx)
                    {
                        // A handler failure, such as a missing Params or Action, ends only this
                        // message and not the loop.
                        Debug.LogError("Error handling WebSocket message: " + handleEx.Message);
                    }
                }
            }
            catch (WebSocketException ex)
            {
                Debug.LogError("WebSocket error: " + ex.Message);
                
                // Track WebSocket receive error
                try {
                    Debug.LogWarning($"{ex}: WebSocket receive error");
                } catch (Exception trackEx) {
                    Debug.LogError($"Failed to track WebSocket receive error: {trackEx.Message}");
                }
                
                // Try to reconnect if enabled and not already reconnecting
                if (_autoReconnect && _serverUri != null && !_cts.IsCancellationRequested)
                {
                    Debug.Log("WebSocket error. Attempting to reconnect...");
                    // Skipped after Disconnect because it cancels _cts. The reconnect is awaited
                    // here, so break runs only after ConnectAsync returns, by which time any new
                    // receive loop is already running.
                    await ConnectAsync(_serverUri.ToString());
                }
                break;
            }
            catch (Exception ex)
            {
                Debug.LogError("Unexpected error in WebSocket receive loop: " + ex.Message);
                
                // Track unexpected WebSocket error
                try {
                    Debug.LogWarning($"{ex}: Unexpected WebSocket error");
                } catch (Exception trackEx) {
                    Debug.LogError($"Failed to track unexpected WebSocket error: {trackEx.Message}");
                }
                
                // Try to reconnect if enabled and not already reconnecting
                if (_autoReconnect && _serverUri != null && !_cts.IsCancellationRequested)
                {
                    Debug.Log("Unexpected WebSocket error. Attempting to reconnect...");
                    // After Disconnect, ReceiveAsync throws OperationCanceledException and lands
                    // in this catch, and the cancellation check skips the reconnect.
                    await ConnectAsync(_serverUri.ToString());
                }
                break;
            }
        }
    }


    /// <summary>
    /// Updates the splash screen from a progress notification. InProgress shows the version, the
    /// app name followed by "..." and the reported percentage; Completed drops the dots and sets
    /// 100. Other statuses change nothing. An error, such as missing Params, is logged rather than
    /// thrown. The method is called directly on the receive loop's thread.
    /// </summary>
    public void HandleDownloadProgress(JsonRpcWebsocketResponse response) {
        try
        {
            var installationState = gameManager.splashScreenController.appInstallationStates;

            if (response.Params.Result.Status == "InProgress") {

                // The version is reworded, so "v.2.1" becomes "Version 2.1", and a null version
                // shows empty text.
                gameManager.splashScreenController.UpdateVersionText(response.Params.Result.ContainerVersion?.Replace("v.", "Version ") ?? "");
                gameManager.splashScreenController.UpdateLoadingText(installationState + " " + response.Params.Result.AppName + "...");
                gameManager.splashScreenController.UpdateProgress(response.Params.Result.Percentage);
            }

            if (response.Params.Result.Status == "Completed") {

                gameManager.splashScreenController.UpdateLoadingText(installationState + " " + response.Params.Result.AppName);
                gameManager.splashScreenController.UpdateVersionText(response.Params.Result.ContainerVersion?.Replace("v.", "Version ") ?? "");
                // Completion fills the bar whatever percentage was last reported.
                gameManager.splashScreenController.UpdateProgress(100f);
            }
        } catch (Exception ex)
        {
            Debug.LogError("Error handling download progress: " + ex.Message);
        }
    }


    /// <summary>
    /// Turns a notification into a window action on the game's active window. INIT records the
    /// socket id, CLOSE closes the window and its action windows, and SEARCH closes only the action
    /// windows. Any other action opens or closes one action window depending on Active. ToUpper
    /// makes the match ignore case. Each branch is queued to the main thread, and a response
    /// without Params or Result does nothing.
    /// </summary>
    public void HandleHttpResponse(JsonRpcWebsocketResponse response) {

        if (response != null && response.Params != null && response.Params.Result != null)
        {
            var title = response.Params.Result.Title;
            var action = response.Params.Result.Action;
            var id = response.Params.Result.Id;
            var active = response.Params.Result.Active;
            var position = response.Params.Result.Position;
            var coordinates = response.Params.Result.Coordinates;
            var size = response.Params.Result.Size;
            var contentResolution = response.Params.Result.ContentResolution;
            var type = response.Params.Result.Type;
            var url = response.Params.Result.Url;

            // Null arrays print as empty lists only in this log; the branches below index
            // coordinates and size directly. A null Action throws on ToUpper, and the receive loop
            // catches it.
            Debug.Log($"Action: {action.ToUpper()}, ID: {id}, Active: {active}, Position: {position}, Coordinates: {string.Join(",", coordinates ?? new float[]{})}, Size: {string.Join(",", size ?? new float[]{})}, Content Resolution: {string.Join(",", contentResolution ?? new int[]{})}, Type: {type}, URL: {url}");

            // Read when the message arrives, not when the queued work runs, so queued work acts on
            // the window that was active at receive time.
            var windowEntity = gameManager.activeWindow;

            switch (action.ToUpper()) {
                case "INIT":
                    UnityMainThreadDispatcher.Instance().Enqueue(() =>
                    {
                        if (windowEntity?.controlWindow != null) {
                            // The id is stored only when the active window has a control window.
                            windowEntity.websocketId = id;
                        }
                    });
                    break;
                case "CLOSE":
                    UnityMainThreadDispatcher.Instance().Enqueue(async () =>
                    {
                        foreach(var actionWindow in windowEntity?.actionWindows ?? new List<WindowEntity>())
                        {
                            actionWindow.controlWindow.CloseWindow();
                        }

                        if (windowEntity?.controlWindow != null) {
                            // Action windows are closed first. The save, requested with
                            // deleteSettings and isClosing, is awaited before the window itself
                            // closes.
                            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, deleteSettings: true, isClosing: true);
                            windowEntity.controlWindow.CloseWindow();
                        }

                        // Runs whether or not a window was closed. The coroutine belongs to this
                        // component, so it stops if this object is disabled or destroyed.
                        StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(false, 0.5f));
                    });
                    break;
                case "SEARCH":
                    UnityMainThreadDispatcher.Instance().Enqueue(async () =>
                    {
                        foreach(var actionWindow in windowEntity?.actionWindows ?? new List<WindowEntity>())
                        {
                            actionWindow.controlWindow.CloseWindow();
                        }

                        await Task.Delay(1000);
                        gameManager.instantiateWindowController.CleanUpActionWindows();
                    });
                    break;
                default:
                    UnityMainThreadDispatcher.Instance().Enqueue(async () =>
                    {
                        var actionWindows = windowEntity.actionWindows;

                        if (!active) {
                            foreach (var actionWindow in actionWindows)
                            {
                                
                                // Candidates are visible action windows other than the active
                                // window. A window closes when its websocketId equals id and its
                                // name contains title, so every window that matches closes.
                                if (actionWindow.gameObject.activeInHierarchy && actionWindow != windowEntity) {

                                    if (actionWindow.websocketId == id && actionWindow.name.Contains(title)) {
                                        actionWindow.controlWindow.CloseWindow();
                                    }
                                }
                            }
                        } else {
                            // The mouse is projected onto the plane at the active window's depth,
                            // and the new window is offset from that point by coordinates[0] and
                            // [1]. For example, mouse (2, 1) with coordinates [0.5, -0.3] gives
                            // (2.5, 0.7, z).
                            Vector3 mouseInWorld = WindowHelper.GetMouseWorldOnPlane(windowEntity.transform.position.z, gameManager.cameraController.mainCamera);
                            float x = mouseInWorld.x + coordinates[0];
                            float y = mouseInWorld.y + coordinates[1];
                            // Needs at least two entries in coordinates and three in size; a
                            // shorter array throws inside this queued action.
                            await gameManager.instantiateWindowController.InstantiateActionWindow(title, new Vector3(x, y, windowEntity.transform.position.z), id, url, true, new Vector3(size[0], size[1], size[2]), contentResolution);
                        }

                        await Task.Delay(1000);
                        gameManager.instantiateWindowController.CleanUpActionWindows();
                    });
                    break;
            }

        }

    }

    /// <summary>
    /// Cancels first, so the retry loop, pending receives and error handlers see the cancellation
    /// and don't reconnect. It then disposes and clears the socket, so the next ConnectAsync
    /// creates a new socket and a new cancellation source.
    /// </summary>
    public void Disconnect()
    {
        // Cancel any ongoing operations first
        if (_cts != null)
        {
            _cts.Cancel();
        }

        // Close and dispose the WebSocket if it exists and is not closed
        if (_client != null && _client.State != WebSocketState.Closed)
        {
            _client.Dispose();
            _client = null;
        }
    }

    public void SetAutoReconnect(bool enabled)
    {
        _autoReconnect = enabled;
    }
}
