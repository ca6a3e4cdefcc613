/*
 * Shows loading progress on a splash screen. Each update method wraps its UI change in an action
 * queued under a lock, and Update runs the queued actions on the main thread every frame.
 * Installation-state changes go through an event whose handler is subscribed in Start.
 * TrackLoadingProgress is a coroutine that estimates progress from elapsed time rather than from
 * load events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Random = UnityEngine.Random;
using TMPro;
using OpenTelemetry.Trace;
using System.Text.Json;
using System.Linq;

public class ProgressBar : MonoBehaviour
{
    public Slider slider;

    public void SetProgress(float progress)
    {
        slider.value = progress;
    }
}
public class SplashScreenController : MonoBehaviour
{

    public ProgressBar progressBar;
    public TextMeshProUGUI percentageText;
    public TextMeshProUGUI loadingText;
    public TextMeshProUGUI versionText;
    public GameManager gameManager;
    public AppInstallationStates appInstallationStates;

    // event and queue
    public event Action<AppInstallationStates> OnAppInstallationStatesChanged;
    private Queue<Action> mainThreadActions = new();
    public void Start()
    {
        // Subscribed in Start, so states raised before Start have no handler.
        OnAppInstallationStatesChanged += HandleOnAppInstallationStatesChanged;
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
    }

    private void UpdateAppInstallationStates(AppInstallationStates appInstallationStates)
    {
        OnAppInstallationStatesChanged?.Invoke(appInstallationStates);
    }

    public void HandleOnAppInstallationStatesChanged(AppInstallationStates appInstallationStates)
    {
        QueueMainThreadAction(() =>
        {
            this.appInstallationStates = appInstallationStates;
            // The text is the state's name, a space, the app the init request currently reports,
            // and an ellipsis.
            loadingText.text = $"{appInstallationStates} {gameManager.initHttp.currentApp}...";
        });
    }

    public void UpdateProgress(float progress)
    {
        QueueMainThreadAction(() =>
        {
            progressBar.SetProgress(progress);
            // F0 rounds to a whole number, so 42.6 shows as "43%"; the text treats progress as a
            // percentage.
            percentageText.text = string.Format("{0:F0}%", progress);
        });
    }

    public void UpdateLoadingText(string text)
    {
        QueueMainThreadAction(() =>
        {
            loadingText.text = text;
        });
    }

    public void UpdateVersionText(string version)
    {
        QueueMainThreadAction(() =>
        {
            versionText.text = version;
        });
    }

    /// <summary>
    /// Progress is elapsed time divided by the title count times timePerWindow. With 3 titles at 2
    /// seconds each, after 4.5 seconds progress is 0.75 and the title index is 2.
    /// </summary>
    public IEnumerator TrackLoadingProgress(List<string> windowTitles, float timePerWindow, Action<float, string> onProgress)
    {
        int totalWindows = windowTitles.Count;
        float totalTime = totalWindows * timePerWindow;
        float elapsedTime = 0f;
        int currentIndex = 0;

        while (elapsedTime < totalTime)
        {
            elapsedTime += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsedTime / totalTime);

            // Estimate which window is being loaded
            int estimatedIndex = Mathf.Min((int)(elapsedTime / timePerWindow), totalWindows - 1);

            if (estimatedIndex != currentIndex)
            {
                currentIndex = estimatedIndex;
            }

            string currentTitle = windowTitles[currentIndex];
            onProgress?.Invoke(progress, currentTitle);

            yield return null; // Wait for the next frame
        }

        // Ensure it completes at 100%
        onProgress?.Invoke(1f, windowTitles[windowTitles.Count - 1]);
    }

    private void QueueMainThreadAction(Action action)
    {
        lock (mainThreadActions)
        {
            mainThreadActions.Enqueue(action);
        }
    }

    private void Update()
    {
        lock (mainThreadActions)
        {
            while (mainThreadActions.Count > 0)
            {
                var action = mainThreadActions.Dequeue();
                // Actions run while the lock is held, so another thread that is enqueuing waits
                // until the queue is drained.
                action?.Invoke();
            }
        }
    }
}
