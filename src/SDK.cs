/// <summary>
/// Static slots holding the current platform and matchmaking implementations.
/// </summary>
public class SDK
{
    public static ISDK Instance;
    public static IMatchmakingSDK Matchmaking;
}
