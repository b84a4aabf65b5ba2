// Stand-in for the Steamworks API's networking (Facepunch.Steamworks SteamNetworking P2P packets and
// SteamNetworkingSockets with SocketManager/ConnectionManager): packets and socket messages go into the
// receiver's inbox in the shared folder of this machine (see LocalSteamUser), never over a network. A relay
// socket is reached by the host's SteamId; a normal socket by a port number of this machine. Connection
// status changes (OnConnecting, OnDisconnected) are raised by SteamClient.RunCallbacks; messages by Receive.
using System;
using System.Collections.Generic;
using System.Threading;
using Steamworks.Data;

namespace Steamworks
{
    /// <summary>
    /// Routes the P2P and socket calls to LocalSteamUser, through SteamClient.Me (which throws
    /// before SteamClient.Init) or through its static connection table.
    /// </summary>
    public enum P2PSend { Unreliable, Reliable }

    public static class SteamNetworking
    {
        public static Action<SteamId> OnP2PSessionRequest;

        /// <summary>
        /// The send type is ignored here, so Unreliable packets are handled like Reliable ones,
        /// unlike Steam, where unreliable packets may be dropped.
        /// </summary>
        public static bool SendP2PPacket(SteamId steamid, byte[] data, int length = -1, int nChannel = 0, P2PSend sendType = P2PSend.Reliable) =>
            SteamClient.Me.SendP2P(steamid, data, length, nChannel);
        public static bool AcceptP2PSessionWithUser(SteamId user) => SteamClient.Me.AcceptP2P(user);
        public static bool CloseP2PSessionWithUser(SteamId user) => SteamClient.Me.CloseP2P(user);
        public static bool IsP2PPacketAvailable(int channel = 0) => SteamClient.Me.IsP2PAvailable(channel);
        public static P2Packet? ReadP2PPacket(int channel = 0) => SteamClient.Me.ReadP2P(channel);
    }

    public static class SteamNetworkingSockets
    {
        public static T CreateRelaySocket<T>(int virtualport = 0) where T : SocketManager, new() => SteamClient.Me.Listen<T>(virtualport);
        public static T CreateNormalSocket<T>(NetAddress address) where T : SocketManager, new() => SteamClient.Me.Listen<T>(address.Port, false);
        public static T ConnectRelay<T>(SteamId serverId, int virtualport = 0) where T : ConnectionManager, new() => SteamClient.Me.Connect<T>(serverId, virtualport);
        public static T ConnectNormal<T>(NetAddress address) where T : ConnectionManager, new() => SteamClient.Me.Connect<T>(0, address.Port, false);
    }

    public class SocketManager
    {
        internal LocalSteamUser User;
        internal string Key;
        internal int Port;
        readonly object gate = new object();

        // Replaced, not changed, on accept and close, so a thread looping over it is never disturbed.
        public List<Connection> Connected = new List<Connection>();

        internal void Change(Action<List<Connection>> change)
        {
            lock (gate)
            {
                var l = new List<Connection>(Connected);
                change(l);
                Connected = l;
            }
        }

        public virtual void OnConnecting(Connection connection, ConnectionInfo info) => connection.Accept();
        public virtual void OnDisconnected(Connection connection, ConnectionInfo info) => connection.Close();
        public virtual void OnMessage(Connection connection, NetIdentity identity, IntPtr data, int size, long messageNum, long recvTime, int channel) { }

        // Delivers waiting messages through OnMessage on the calling thread; idles a moment when there are none.
        public int Receive(int bufferSize = 32, bool receiveToEnd = true)
        {
            User.Pump();
            int n = 0;
            foreach (var c in Connected)
                n += LocalSteamUser.Deliver(c.Id, receiveToEnd ? int.MaxValue : bufferSize - n,
                    (k, p, size) => OnMessage(c, new NetIdentity(k.Peer), p, size, k.Count, DateTime.UtcNow.Ticks, 0));
            // Sleeping 1 ms when nothing arrived is extra to Steam, whose receive call returns at
            // once.
            if (n == 0) Thread.Sleep(1);
            return n;
        }

        public bool Close()
        {
            User.Unlisten(this);
            return true;
        }
    }

    public class ConnectionManager
    {
        public Connection Connection;

        public virtual void OnDisconnected(ConnectionInfo info) => Connection.Close();
        public virtual void OnMessage(IntPtr data, int size, long messageNum, long recvTime, int channel) { }

        public int Receive(int bufferSize = 32, bool receiveToEnd = true)
        {
            LocalSteamUser.PumpFor(Connection.Id);
            int n = LocalSteamUser.Deliver(Connection.Id, receiveToEnd ? int.MaxValue : bufferSize,
                (k, p, size) => OnMessage(p, size, k.Count, DateTime.UtcNow.Ticks, 0));
            if (n == 0) Thread.Sleep(1);
            return n;
        }

        public void Close(bool linger = false, int reasonCode = 0, string debugString = "Closing Connection") => Connection.Close(linger, reasonCode, debugString);
    }
}

namespace Steamworks.Data
{
    public struct P2Packet
    {
        public SteamId SteamId;
        public byte[] Data;
    }

    public enum SendType { Unreliable, Reliable }

    public struct NetAddress
    {
        public ushort Port;
        /// <summary>
        /// AnyIp and LocalHost give the same value in this stub, which keeps only the port, unlike
        /// Steam, which also records the address.
        /// </summary>
        public static NetAddress AnyIp(ushort port) => new NetAddress { Port = port };
        public static NetAddress LocalHost(ushort port) => new NetAddress { Port = port };
    }

    public struct NetIdentity
    {
        readonly ulong id;
        internal NetIdentity(ulong steamId) { id = steamId; }
        public bool IsSteamId => id != 0;
        public SteamId SteamId => id;
    }

    public struct ConnectionInfo
    {
        public NetIdentity Identity { get; internal set; }
    }

    // A handle: the connection's state lives in LocalSteamUser's table under Id.
    public struct Connection
    {
        public uint Id { get; set; }
        internal Connection(uint id) { Id = id; }

        public long UserData
        {
            get => LocalSteamUser.UserDataOf(Id);
            set => LocalSteamUser.SetUserData(Id, value);
        }

        public Result Accept() => LocalSteamUser.AcceptConn(Id);
        public bool Close(bool linger = false, int reasonCode = 0, string debugString = "Closing Connection") => LocalSteamUser.CloseConn(Id);
        public Result Flush() => LocalSteamUser.Conns.ContainsKey(Id) ? Result.OK : Result.InvalidParam;
        public Result SendMessage(byte[] data, SendType sendType = SendType.Reliable, ushort laneIndex = 0) => LocalSteamUser.SendConn(Id, data);
        public override string ToString() => Id.ToString();
    }
}
