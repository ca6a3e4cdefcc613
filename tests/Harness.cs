using System;
using System.Threading.Tasks;
using UnityEngine;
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

    protected void Frames(float seconds) => Engine.RunUntil(() => false, seconds);

    /// <summary>Loads the scene and runs the startup until the splash is hidden.</summary>
    protected void Start(Action eachFrame = null)
    {
        Engine.Install();
        scene = Scene.Load();
        Run(() =>
        {
            eachFrame?.Invoke();
            return scene.initHttp.appInstallationStates == AppInstallationStates.Ready && !scene.splash.activeSelf;
        });
    }

    public void Dispose()
    {
        scene?.initHttp._webSocketClient.Disconnect();
        Engine.ClearScene();
    }
}
