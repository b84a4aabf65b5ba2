/*
 * Represents one Stove lobby member, by member number, as an IConnection; Id and UserData are
 * worked out on each read, and messages go out through the Stove matchmaking handler.
 */
using UnityEngine;
using System.Linq;

public class StoveConnection : IConnection
{
    private ulong UID;

    public StoveConnection(ulong uid)
    {
        UID = uid;
    }

    public uint Id
    {
        get
        {
            // Id is the member's position among non-owner members; for example [owner, A, B] gives
            // B the Id 1, while a non-member's -1 casts to a large uint.
            return (uint)NetworkHandler.Instance.NowLobby.Members.Where(x => x.Id != NetworkHandler.Instance.NowLobby.Owner.Id)
                                .ToList()
                                .FindIndex(x => x.Id == UID );
        }
    }
    public long UserData
    {
        get
        {
            return Store.Global.GetAll<TeamInfo>().Find(x => x.LastPlayer == UID).ID;
        }
    }
    public int SendMessage(byte[] data)
    {
        StovePacket packet = new StovePacket() { Type = StovePacketType.Single, To = UID, Data = data };
        ((StoveMatchmakingHandler)SDK.Matchmaking).SendPacketInOpenGame(packet);

        return 0;
    }
}
