/*
 * Queues actions from any thread and runs them in Update on Unity's main thread, one per frame, in
 * enqueue order.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private readonly ConcurrentQueue<Action> _executionQueue = new ConcurrentQueue<Action>();

    void Update()
    {
        if (_executionQueue.TryDequeue(out var action))
        {
            action.Invoke();
        }
    }

    public void Enqueue(Action action)
    {
        _executionQueue.Enqueue(action);
    }
}
