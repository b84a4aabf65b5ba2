/*
 * Wraps a task so its result is transformed by a function, with completion taken straight from the
 * wrapped task.
 */
using System;

public class MapAsyncTask<T, A> : IAsyncTask<A>
{
    IAsyncTask<T> Pre;
    Func<T, A> Map;

    public MapAsyncTask(IAsyncTask<T> pre, Func<T, A> map)
    {
        Pre = pre;
        Map = map;
    }

    public bool IsComplete => Pre.IsComplete;

    /// <summary>
    /// Map runs again on every read of Result, and nothing is cached.
    /// </summary>
    public A Result => Map(Pre.Result);
}

public static class AsyncTaskExt
{
    public static IAsyncTask<A> Map<T, A>(this IAsyncTask<T> pre, Func<T, A> map)
    {
        return new MapAsyncTask<T, A>(pre, map);
    }
}
