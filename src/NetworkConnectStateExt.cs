/// <summary>
/// Treats both the Client and Server connection states as being in a network game.
/// </summary>
public static class NetworkConnectStateExt
{
    public static bool IsInGame(this NetworkConnectState state)
    {
        return state == NetworkConnectState.Client || state == NetworkConnectState.Server;
    }
}
