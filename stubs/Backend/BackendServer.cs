// Stand-in for the OA-App backend (not on these machines): JSON-RPC 2.0 over HTTP for the app store,
// installs, updates, starts and workspaces, and notices to WebSocket subscribers. Listens on 127.0.0.1
// only, on the port and paths that config.json names. State is kept in memory while it runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class BackendServer
{
    readonly JsonArray apps = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "apps.json"))).AsArray();
    readonly ConcurrentDictionary<WebSocket, long> subscribers = new ConcurrentDictionary<WebSocket, long>();
    readonly object gate = new object();
    JsonArray workspaces;
    long nextSubscription;
    WebApplication app;

    /// <summary>What app_install answers; a test may set another status.</summary>
    public string InstallStatus { get; set; } = "installed";

    public BackendServer() => Reset();

    /// <summary>Forgets every saved window: one empty workspace "Main", as at the first start.</summary>
    public void Reset()
    {
        lock (gate) workspaces = new JsonArray(new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(), ["name"] = "Main", ["settings"] = new JsonObject(), ["app_states"] = new JsonObject()
        });
    }

    public static (Uri rpc, Uri ws) ConfiguredUris()
    {
        var config = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json")));
        return (new Uri((string)config["AppstoreApiUrl"]), new Uri((string)config["WebSocketServerAddress"]));
    }

    public async Task StartAsync()
    {
        var (rpc, ws) = ConfiguredUris();
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{rpc.Port}");
        app.UseWebSockets();
        app.MapPost(rpc.AbsolutePath, HandleRpc);
        app.Map(ws.AbsolutePath, HandleWebSocket);
        await app.StartAsync();
        Console.WriteLine($"Backend stand-in: JSON-RPC on {rpc}, WebSocket on {ws}");
    }

    public Task StopAsync() => app.StopAsync();

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    async Task HandleRpc(HttpContext context)
    {
        var request = await JsonNode.ParseAsync(context.Request.Body);
        string method = (string)request["method"];
        JsonNode id = request["id"]?.DeepClone(), parameters = request["params"];
        Console.WriteLine($"rpc {method} {parameters?.ToJsonString()}");
        JsonObject response = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id };
        try
        {
            response["result"] = new JsonObject { ["data"] = await Dispatch(method, parameters) };
        }
        catch (Exception ex) when (ex is RpcException || ex is NullReferenceException || ex is InvalidOperationException)
        {
            response["error"] = new JsonObject { ["code"] = (ex as RpcException)?.Code ?? -32602, ["message"] = ex.Message };
        }
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(response.ToJsonString());
    }

    async Task<JsonNode> Dispatch(string method, JsonNode parameters)
    {
        switch (method)
        {
            case "appstore_get_published_apps":
                return new JsonObject { ["apps"] = apps.DeepClone() };
            case "app_install":
                var installed = FindApp((string)parameters["app"]["id"]);
                for (int percentage = 0; percentage < 100; percentage += 25)
                {
                    Broadcast("download_progress", Progress(installed, "InProgress", percentage));
                    await Task.Delay(150);
                }
                Broadcast("download_progress", Progress(installed, "Completed", 100));
                return new JsonObject { ["status"] = InstallStatus };
            case "app_update":
                FindApp((string)parameters["app"]["id"]);
                return new JsonObject { ["status"] = "updated" };
            case "app_start":
                var started = FindApp((string)parameters["app"]["id"]);
                FindWorkspace((string)parameters["app"]["workspace_id"]);
                return new JsonObject
                {
                    ["status"] = "started", ["id"] = started["id"].DeepClone(), ["name"] = started["name"].DeepClone(),
                    ["workspace_id"] = parameters["app"]["workspace_id"].DeepClone()
                };
            case "app_get_workspaces":
                lock (gate) return new JsonObject { ["workspaces"] = workspaces.DeepClone() };
            case "app_update_state":
                string appId = (string)parameters["app"]["id"];
                FindApp(appId);
                lock (gate)
                {
                    var states = FindWorkspace((string)parameters["app"]["workspace_id"])["app_states"].AsObject();
                    states[appId] = new JsonObject { ["id"] = appId, ["settings"] = parameters["app"]["settings"].DeepClone() };
                }
                return new JsonObject { ["status"] = "updated" };
            case "portfolio_notify":
                Broadcast(method, parameters.DeepClone());
                return new JsonObject { ["status"] = "sent", ["subscribers"] = subscribers.Count };
            default:
                throw new RpcException(-32601, $"Method not found: {method}");
        }
    }

    static JsonObject Progress(JsonNode app, string status, int percentage) => new JsonObject
    {
        ["status"] = status, ["percentage"] = percentage, ["app_name"] = app["name"].DeepClone(), ["container_version"] = "v.1.0." + percentage
    };

    JsonNode FindApp(string id) =>
        apps.FirstOrDefault(a => (string)a["id"] == id) ?? throw new RpcException(-32602, $"Unknown app: {id}");

    JsonNode FindWorkspace(string id) =>
        workspaces.FirstOrDefault(w => (string)w["id"] == id) ?? throw new RpcException(-32602, $"Unknown workspace: {id}");

    void Broadcast(string method, JsonNode result)
    {
        foreach (var (socket, subscription) in subscribers.ToArray())
        {
            var notice = new JsonObject
            {
                ["jsonrpc"] = "2.0", ["method"] = method,
                ["params"] = new JsonObject { ["subscription"] = subscription, ["result"] = result.DeepClone() }
            };
            try
            {
                lock (socket) socket.SendAsync(Encoding.UTF8.GetBytes(notice.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
            catch (Exception)
            {
                subscribers.TryRemove(socket, out _);
            }
        }
    }

    async Task HandleWebSocket(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 400;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var buffer = new byte[4096];
        while (socket.State == WebSocketState.Open)
        {
            WebSocketReceiveResult received;
            try { received = await socket.ReceiveAsync(buffer, CancellationToken.None); }
            catch (WebSocketException) { break; }
            if (received.MessageType == WebSocketMessageType.Close) break;
            var message = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
            if ((string)message["method"] != "subscribe") continue;
            long subscription = Interlocked.Increment(ref nextSubscription);
            var answer = new JsonObject { ["jsonrpc"] = "2.0", ["result"] = subscription, ["id"] = message["id"]?.DeepClone() };
            lock (socket) socket.SendAsync(Encoding.UTF8.GetBytes(answer.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            subscribers[socket] = subscription;
            Console.WriteLine($"ws subscribe {message["params"]} -> subscription {subscription}");
        }
        subscribers.TryRemove(socket, out _);
    }

    class RpcException : Exception
    {
        public int Code { get; }
        public RpcException(int code, string message) : base(message) { Code = code; }
    }
}
