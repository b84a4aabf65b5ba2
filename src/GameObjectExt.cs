/*
 * Lets a MonoBehaviour wait on an IAsyncTask by polling it once per frame in a coroutine, then
 * passing the result to a callback.
 */
using UnityEngine;
using System;
using System.Collections;

public static class GameObjectExt
{
    public static IEnumerator Routine<T>(this IAsyncTask<T> task, Action<T> after)
    {
        while (!task.IsComplete)
            yield return null;

        after(task.Result);
    }

    public static Coroutine StartAsyncTaskRoutine<T>(this MonoBehaviour obj, IAsyncTask<T> task, Action<T> after)
    {
        return obj.StartCoroutine(task.Routine(after));
    }
}
