/// <summary>
/// A pollable operation: check IsComplete, then read Result.
/// </summary>
public interface IAsyncTask<T>
{
    bool IsComplete { get; }
    T Result { get; }
}
