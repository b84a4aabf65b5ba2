using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs work off the main thread; a coroutine yields the returned routine to wait for it. (The
/// game has a class named Action, hence System.Action.)
/// </summary>
public static class BackWorker
{
    public static IEnumerator RunInBackground(System.Action work)
    {
        var task = Task.Run(work);
        while (!task.IsCompleted)
            yield return null;
        if (task.IsFaulted)
            Debug.LogError(task.Exception);
    }
}
