/// <summary>
/// Single goes to one member (To), Broadcast to every member, P2P carries raw P2P data.
/// </summary>
public enum StovePacketType
{
    Single,
    Broadcast,
    P2P,
}
