/// <summary>
/// Holds a matchmaking user's numeric id and nickname; IsMe is true when that id equals the current
/// matchmaking user's Id.
/// </summary>
public class StoveFriend : IFriend
{
    private ulong id;
    private string name;

    public StoveFriend(ulong id, string name)
    {
        this.id = id;
        this.name = name;
    }
    public ulong Id => id;
    public string Name => name;
    public bool IsMe => id == SDK.Matchmaking.Id;
}
