using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendFixture> { }

public class BackendFixture : IAsyncLifetime
{
    public BackendServer Server { get; set; } = new BackendServer();
    public Task InitializeAsync() => Server.StartAsync();
    public Task DisposeAsync() => Server.StopAsync();
}

/// <summary>The example's scene against the backend stand-in, the loop stepped on the test's thread.</summary>
[Collection("backend")]
public abstract class SceneTest : IDisposable
{
    protected readonly BackendFixture backend;
    protected Scene scene;

    protected SceneTest(BackendFixture backend)
    {
        this.backend = backend;
        backend.Server.Reset();
        Engine.ClearScene();
    }

    protected void Run(Func<bool> condition, float seconds = 30) => Assert.True(Engine.RunUntil(condition, seconds), "timed out");

    /// <summary>One frame of a sixtieth of a second.</summary>
    protected void Step() => Engine.Step(1f / 60f);

    /// <summary>Sixty frames a second of game time, however slow the machine.</summary>
    protected void Frames(float seconds)
    {
        for (int i = 0; i < seconds * 60; i++)
        {
            Step();
            System.Threading.Thread.Sleep(16);
        }
    }

    /// <summary>Loads the scene and runs the startup until the splash is hidden.</summary>
    protected void Load()
    {
        Engine.Install();
        scene = Scene.Load();
    }

    protected void Start(Action eachFrame = null)
    {
        Load();
        Run(() =>
        {
            eachFrame?.Invoke();
            return scene.initHttp.appInstallationStates == AppInstallationStates.Ready && !scene.splash.activeSelf;
        });
    }

    protected const string PortfolioId = "c4d5e6f7-0819-4a2b-9c3d-4e5f6a7b8c33";
    protected const string TrackerId = "3f1c2a7e-5b8d-4c1e-9a2f-6d7e8b9c0a11";
    static readonly HttpClient http = new HttpClient();

    /// <summary>A JSON-RPC call to the backend stand-in, as curl would make it.</summary>
    protected static JsonNode Rpc(string method, JsonNode parameters = null)
    {
        var request = new JsonObject { ["jsonrpc"] = "2.0", ["method"] = method, ["id"] = 1, ["params"] = parameters };
        var answer = Task.Run(() => http.PostAsync(BackendServer.ConfiguredUris().rpc, new StringContent(request.ToJsonString()))).Result;
        return JsonNode.Parse(answer.Content.ReadAsStringAsync().Result)["result"]["data"];
    }

    /// <summary>The windows of an app that the backend holds for workspace "Main".</summary>
    protected static JsonArray Saved(string appId) =>
        Rpc("app_get_workspaces")["workspaces"][0]["app_states"][appId]?["settings"]?.AsArray() ?? new JsonArray();

    /// <summary>Clicks an app button and waits until the window it opens is saved.</summary>
    protected WindowEntity Open(string button, string appId)
    {
        int before = Saved(appId).Count;
        scene.Find("Apps/" + button).GetComponent<Button>().onClick.Invoke();
        Run(() => Saved(appId).Count > before && Idle(), 15);
        Frames(0.2f);
        return scene.Windows().Last();
    }

    /// <summary>Records each span of the program's tracing source as it stops.</summary>
    protected static ActivityListener RecordSpans(List<Activity> spans)
    {
        var listener = new ActivityListener
        {
            ShouldListenTo = source => source.Name == Telemetry.TracingUtility.SourceName,
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            ActivityStopped = spans.Add
        };
        ActivitySource.AddActivityListener(listener);
        return listener;
    }

    /// <summary>No save or workspace fetch is queued or running.</summary>
    protected bool Idle() => !scene.gameManager.persistencyManager.queueHttpController._isProcessing;

    public void Dispose()
    {
        scene?.initHttp._webSocketClient.Disconnect();
        Engine.ClearScene();
    }
}
