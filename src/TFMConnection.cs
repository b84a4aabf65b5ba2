/*
 * Wraps the Steamworks lobby, friend, query and connection types behind the game's interfaces and
 * defines the two networking endpoints: TFMSocketManager accepts connections as the server and
 * TFMConnectionManager is the client side. Both exchange TFMPacket objects serialized with
 * BinaryFormatter and pass them through concurrent queues. Run never returns; it sends one queued
 * packet at a time and otherwise calls Receive, whose OnMessage callbacks deserialize and enqueue
 * incoming packets. ReceivePacket drains that queue into PacketHandler.Publish on whichever thread
 * calls it.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Steamworks;
using Steamworks.Data;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lets callers poll IsComplete every frame instead of awaiting; reading Result before completion
/// blocks the caller, because Task.Result blocks.
/// </summary>
public class AsyncSystemTask<T> : IAsyncTask<T>
{
    public System.Threading.Tasks.Task<T> Value {
        get;
        private set;
    }

    public AsyncSystemTask(System.Threading.Tasks.Task<T> task)
    {
        Value = task;
    }

    public bool IsComplete {
        get { return Value.IsCompleted; }
    }

    public T Result {
        get { return Value.Result; }
    }
}

public class SteamFriend : IFriend
{
    public Friend Real;

    public SteamFriend(Friend f)
    {
        Real = f;
    }

    public ulong Id {
        get { return Real.Id; }
    }

    public string Name {
        get { return Real.Name; }
    }

    public bool IsMe {
        get { return Real.IsMe; }
    }
}

public class SteamLobby : ILobby
{
    private Lobby Real;

    public SteamLobby(Lobby l)
    {
        Real = l;
    }

    public int MaxMembers {
        get { return Real.MaxMembers; }
        set { Real.MaxMembers = value; }
    }

    public IEnumerable<IFriend> Members {
        // A new SteamFriend wrapper is built each time the sequence is enumerated.
        get { return Real.Members.Select(f => new SteamFriend(f)); }
    }

    public string Id {
        get { return Real.Id.ToString(); }
    }

    public bool IsOwnedBy(ulong id)
    {
        return Real.IsOwnedBy(id);
    }

    public IAsyncTask<bool> Join()
    {
        // Only RoomEnter.Success counts as joined; any other enter result becomes false.
        return new AsyncSystemTask<bool>(Real.Join().ContinueWith((t) => t.Result == RoomEnter.Success));
    }

    public IFriend Owner {
        get { return new SteamFriend(Real.Owner); }
    }

    public string GetMemberData(IFriend friend, string key)
    {
        // The friend must be a SteamFriend; any other IFriend makes the cast yield null and the
        // Real access throw.
        return Real.GetMemberData((friend as SteamFriend).Real, key);
    }

    public bool DeleteData(string key)
    {
        return Real.DeleteData(key);
    }

    public void SetMemberData(string key, string value)
    {
        Real.SetMemberData(key, value);
    }

    public void Leave()
    {
        Real.Leave();
    }

    public string GetData(string key)
    {
        return Real.GetData(key);
    }

    public bool SetData(string key, string value)
    {
        return Real.SetData(key, value);
    }

    public bool SendChatString(string chat)
    {
        return Real.SendChatString(chat);
    }

    public int MemberCount {
        get { return Real.MemberCount; }
    }

    public bool SetJoinable(bool joinable)
    {
        return Real.SetJoinable(joinable);
    }

    public void SetPublic()
    {
        Real.SetPublic();
    }

    public void SetPrivate()
    {
        Real.SetPrivate();
    }
}

/// <summary>
/// As a struct, WithKeyValue changes the copy it runs on and returns that copy boxed, so callers
/// should keep building on the returned ILobbyQuery.
/// </summary>
public struct SteamLobbyQuery : ILobbyQuery
{
    private LobbyQuery Real;

    public SteamLobbyQuery(LobbyQuery q)
    {
        Real = q;
    }

    private async System.Threading.Tasks.Task<List<ILobby>> InternalRequest()
    {
        var lobbies = await Real.RequestAsync();
        // A null Steam result, as when no lobby matches, becomes an empty list so callers never
        // see null.
        if (lobbies == null)
            return new List<ILobby>();
        return lobbies.Select(l => new SteamLobby(l)).ToList<ILobby>();
    }

    public IAsyncTask<List<ILobby>> RequestAsync()
    {
        return new AsyncSystemTask<List<ILobby>>(InternalRequest());
    }

    public ILobbyQuery WithKeyValue(string key, string value)
    {
        Real = Real.WithKeyValue(key, value);
        return this;
    }
}

public class TFMSocketManager : SocketManager
{
    /// <summary>
    /// When true, the Steam identity check is skipped and free team slots are handed out in order.
    /// </summary>
    public bool IsLocal = false;
    ConcurrentQueue<SendWait> SendWait = new ConcurrentQueue<SendWait>();
    ConcurrentQueue<TFMPacket> ReceiveWait = new ConcurrentQueue<TFMPacket>();
    MemoryStream SendStream = new MemoryStream();
    public int ServerIndex = 0;
    byte[] ReceiveBuffer = new byte[1024];
    /// <summary>
    /// Per-player key/value data, keyed by player index and created on first write.
    /// </summary>
    public Dictionary<int, UserData> UserData = new Dictionary<int, UserData>();

    public override void OnConnecting(Connection connection, ConnectionInfo info)
    {
        if (!IsLocal)
        {
            // Remote peers are accepted only when their SteamId matches some team's LastPlayer;
            // that team's ID becomes the connection's UserData and later each packet's
            // PlayerIndex.
            if (!info.Identity.IsSteamId)
            {
                Debug.Log("Not Steam");
                connection.Close(false, 0, "Closing Connection");
                return;
            }
            var team = Store.Global.QuerySingle<TeamInfo>(t => t.LastPlayer == info.Identity.SteamId.Value);
            if (team == null)
            {
                connection.Close(false, 0, "Closing Connection");
                return;
            }
            connection.Accept();
            connection.UserData = team.ID;
            return;
        }
        // Local mode takes the first team from index 1 whose LastPlayer is unset and marks it by
        // writing i into LastPlayer; if none is free, the connection is still accepted with its
        // UserData left unchanged.
        for (int i = 1; i < Store.Global.Count<TeamInfo>(); i++)
        {
            var team = Store.Global.Get<TeamInfo>(i);
            if (team.LastPlayer == null)
            {
                connection.UserData = i;
                Store.Global.Get<TeamInfo>(i).LastPlayer = (ulong)i;
                break;
            }
        }
        connection.Accept();
    }

    public override void OnDisconnected(Connection connection, ConnectionInfo info)
    {
        base.OnDisconnected(connection, info);

        // Only single-match play reacts to a lost peer, by closing the server and returning to the
        // lobby scene; in other modes nothing further happens.
        var multiplay = Store.Global.Get<MultiplayData>(0);
        if (multiplay?.Type == MultiplayType.SingleMatch)
        {
            NetworkHandler.Instance.CloseServer(false);
            SceneManager.LoadScene("SingleMatchLobbyScene");
        }
    }

    public override void OnMessage(Connection connection, NetIdentity identity, System.IntPtr data, int size, long messageNum, long recvTime, int channel)
    {
        // The buffer grows to the largest message seen and never shrinks; the stream spans the
        // whole buffer, but only one object is read from its start.
        if (ReceiveBuffer.Length < size)
            ReceiveBuffer = new byte[size];
        Marshal.Copy(data, ReceiveBuffer, 0, size);

        BinaryFormatter bf = new BinaryFormatter { Binder = new GameTypeBinder() };
        using (MemoryStream ms = new MemoryStream(ReceiveBuffer))
        {
            var packet = (TFMPacket)bf.Deserialize(ms);
            // The sender index comes from the connection's stored team ID, not from the packet's
            // own contents.
            packet.PlayerIndex = (int)connection.UserData;
            ReceiveWait.Enqueue(packet);
        }
    }


    /// <summary>
    /// Publishes at once on the calling thread, bypassing the send queue.
    /// </summary>
    public void SendPacketSelf<T>(T packet) where T : TFMPacket
    {
        PacketHandler.Publish(packet);
    }

    public void SendPacket<T>(uint idx, T data) where T : TFMPacket
    {
        // A packet for a connection id that is not currently connected is dropped without notice.
        int i = Connected.FindIndex(c => c.Id == idx);
        if (i < 0 || i >= Connected.Count)
            return;
        SendWait.Enqueue(new SendWait
        {
            Connection = new SteamConnection(Connected[i]),
            IsBroadcasting = false,
            Packet = data
        });
    }

    public void BroadcastPacket<T>(T data, bool withServer) where T : TFMPacket
    {
        // The empty Connection is a placeholder that Send ignores when broadcasting; with
        // withServer the host publishes its copy at once, before any client receives it.
        SendWait.Enqueue(new SendWait
        {
            Connection = new SteamConnection(new Connection()),
            IsBroadcasting = true,
            Packet = data
        });
        if (withServer)
            PacketHandler.Publish(data);
    }

    void Send(SendWait s)
    {
        BinaryFormatter bf = new BinaryFormatter();
        // SendStream is shared between calls, so it is truncated before each packet, and Send must
        // only run on Run's single thread.
        SendStream.SetLength(0);
        bf.Serialize(SendStream, s.Packet);
        byte[] bytes = SendStream.ToArray();

        if (s.IsBroadcasting)
        {
            foreach (var c in Connected)
            {
                c.SendMessage(bytes, SendType.Reliable);
            }
            return;
        }

        var rst = s.Connection.SendMessage(bytes);
        // Steam's OK result is 1; any other send result is only logged.
        if (rst != 1)
            Debug.Log(rst);
    }

    public void Run()
    {
        while (true)
        {
            if (SendWait.TryDequeue(out SendWait a))
            {
                Send(a);
            }
            else
            {
                // Runs only when the send queue is empty, so pending sends always take priority;
                // Receive(32) handles up to 32 messages per call through OnMessage.
                Receive(32);
            }
        }
    }

    public void ReceivePacket()
    {
        while (ReceiveWait.TryDequeue(out TFMPacket a))
        {
            PacketHandler.Publish(a);
        }
    }

    public string GetUserData(int idx, string key)
    {
        // An index with no data yet gives null.
        if (!UserData.ContainsKey(idx))
            return null;
        return UserData[idx].Get(key);
    }

    public void SetUserData(int idx, string key, string value)
    {
        if (!UserData.ContainsKey(idx))
            UserData.Add(idx, new UserData());
        UserData[idx].Add(key, value);
    }
}

public class SteamConnection : IConnection
{
    private Connection Real;

    public SteamConnection(Connection c)
    {
        Real = c;
    }

    public uint Id
    {
        get { return Real.Id; }
    }

    public int SendMessage(byte[] data)
    {
        return (int)Real.SendMessage(data, SendType.Reliable);
    }

    /// <summary>
    /// On the server this holds the team ID set in OnConnecting.
    /// </summary>
    public long UserData {
        get { return Real.UserData; }
    }
}

public class TFMConnectionManager : ConnectionManager
{
    ConcurrentQueue<TFMPacket> SendWait = new ConcurrentQueue<TFMPacket>();
    ConcurrentQueue<TFMPacket> ReceiveWait = new ConcurrentQueue<TFMPacket>();
    MemoryStream SendStream = new MemoryStream();
    byte[] ReceiveBuffer = new byte[1024];

    /// <summary>
    /// Same decode path as the server's, but without a PlayerIndex stamp, since a client has only
    /// the single server connection.
    /// </summary>
    public override void OnMessage(System.IntPtr data, int size, long messageNum, long recvTime, int channel)
    {
        if (ReceiveBuffer.Length < size)
            ReceiveBuffer = new byte[size];
        Marshal.Copy(data, ReceiveBuffer, 0, size);

        BinaryFormatter bf = new BinaryFormatter { Binder = new GameTypeBinder() };
        using (MemoryStream ms = new MemoryStream(ReceiveBuffer))
        {
            var packet = (TFMPacket)bf.Deserialize(ms);
            ReceiveWait.Enqueue(packet);
        }
    }

    public override void OnDisconnected(ConnectionInfo info)
    {
        base.OnDisconnected(info);

        // In single-match play the client returns to the lobby scene; in every other mode it
        // disconnects and goes back to the title scene.
        var multiplay = Store.Global.Get<MultiplayData>(0);
        if (multiplay?.Type == MultiplayType.SingleMatch)
        {
            NetworkHandler.Instance.Disconnect(false);
            SceneManager.LoadScene("SingleMatchLobbyScene");
            return;
        }
        NetworkHandler.Instance.Disconnect(true);
        SceneManager.LoadScene("TitleScene");
    }

    public void SendPacket<T>(T data) where T : TFMPacket
    {
        SendWait.Enqueue(data);
    }

    void Send<T>(T data) where T : TFMPacket
    {
        BinaryFormatter bf = new BinaryFormatter();
        SendStream.SetLength(0);
        bf.Serialize(SendStream, data);
        Connection.SendMessage(SendStream.ToArray(), SendType.Reliable);
        // Flush pushes the message out at once instead of waiting for Steam's batching.
        Connection.Flush();
    }

    public void Run()
    {
        while (true)
        {
            if (SendWait.TryDequeue(out TFMPacket a))
            {
                Send(a);
            }
            else
            {
                Receive(32);
            }
        }
    }

    public void ReceivePacket()
    {
        while (ReceiveWait.TryDequeue(out TFMPacket a))
        {
            PacketHandler.Publish(a);
        }
    }
}
