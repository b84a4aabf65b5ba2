using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs work off the main thread; a coroutine yields the returned routine to wait for it.
/// </summary>
public static class BackWorker
{
    public static IEnumerator RunInBackground(Action work)
    {
        var task = Task.Run(work);
        while (!task.IsCompleted)
            yield return null;
        if (task.IsFaulted)
            Debug.LogError(task.Exception);
    }
}
