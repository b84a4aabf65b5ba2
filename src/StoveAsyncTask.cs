/// <summary>
/// Polls StoveMatchmakingHandler for one request id; when IsComplete first finds the request
/// finished, it consumes and stores the result, and Result stays default(T) until then.
/// </summary>
public class StoveAsyncTask<T> : IAsyncTask<T>
{
    private bool isComplete;
    private T result;
    private StoveMatchmakingHandler Handler;
    private int ID;

    public StoveAsyncTask(StoveMatchmakingHandler handler, int id)
    {
        Handler = handler;
        ID = id;
    }
    public bool IsComplete
    {
        get
        {
            if (Handler.IsTaskComplete(ID))
            {
                isComplete = true;
                result = Handler.ConsumeTaskResult<T>(ID);
            }

            return isComplete;
        }
    }

    public T Result
    {
        get
        {
            return result;
        }
    }
}
