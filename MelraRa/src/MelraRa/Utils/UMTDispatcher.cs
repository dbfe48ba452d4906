using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// Runs actions queued from socket and plugin threads on the main thread, in the Update of an
/// object made before the first scene.
/// </summary>
public class UMTDispatcher : MonoBehaviour
{
    private static readonly ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();

    public static void EnqueueAction(Action action)
    {
        Actions.Enqueue(action);
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void CreateRunner()
    {
        var runner = new GameObject(nameof(UMTDispatcher));
        DontDestroyOnLoad(runner);
        runner.AddComponent<UMTDispatcher>();
    }

    private void Update()
    {
        while (Actions.TryDequeue(out var action))
        {
            // One failing action is logged and does not hold back the ones queued after it.
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
