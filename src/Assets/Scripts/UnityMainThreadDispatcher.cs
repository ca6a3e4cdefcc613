/*
 * Lets other threads pass work to Unity's main thread: Enqueue adds actions under a lock, and
 * Update runs them each frame. Instance lazily creates a persistent host object. The queue is
 * static, so actions wait until a host exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static readonly Queue<Action> _executionQueue = new Queue<Action>();
    private static UnityMainThreadDispatcher _instance;

    public static UnityMainThreadDispatcher Instance()
    {
        if (_instance == null)
        {
            var go = new GameObject("UnityMainThreadDispatcher");
            _instance = go.AddComponent<UnityMainThreadDispatcher>();
            DontDestroyOnLoad(go);
        }

        return _instance;
    }

    void Update()
    {
        // Actions run inside the lock, which is reentrant, so an action that enqueues more work
        // gets it run in this same drain.
        lock (_executionQueue)
        {
            while (_executionQueue.Count > 0)
            {
                var action = _executionQueue.Dequeue();
                // A throwing action is logged, and the rest still run.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Exception in UnityMainThreadDispatcher action: {e}");
                }
            }
        }
    }

    public void Enqueue(Action action)
    {
        // Null actions are ignored rather than queued.
        if (action == null)
            return;

        lock (_executionQueue)
        {
            _executionQueue.Enqueue(action);
        }
    }
}
