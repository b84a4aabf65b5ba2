// Part of the stand-in for the Steamworks API (Facepunch.Steamworks): one signed-in local Steam user and the
// work behind the static facade (SteamClient, SteamMatchmaking, SteamNetworking, ...), which is bound to the
// user this process signed in as. A test can make a second user with `new LocalSteamUser(id, name, dir)` and
// drive it through its own methods and events. Lobbies, chat, P2P packets and socket messages go through the
// shared folder of LocalPlatformUser; remote-storage files and stats stay in the user's folder there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LocalPlatform;
using Steamworks.Data;

namespace Steamworks
{
    public class LocalSteamUser
    {
        public readonly LocalPlatformUser Core;
        public Action<Lobby, Friend> MemberJoined, MemberLeft;
        public Action<Lobby, Friend, string> Chat;
        public Action<Lobby> DataChanged, Entered;
        public Action<Result, Lobby> Created;
        public Action<SteamId> P2PRequest;
        public Action<Lobby, SteamId> JoinRequested;

        readonly ConcurrentQueue<Action> calls = new ConcurrentQueue<Action>();
        readonly object gate = new object();
        readonly HashSet<ulong> accepted = new HashSet<ulong>(), asked = new HashSet<ulong>();
        readonly List<(ulong, int, byte[])> pending = new List<(ulong, int, byte[])>(), ready = new List<(ulong, int, byte[])>();
        readonly Dictionary<string, int> stats;
        internal readonly ConcurrentDictionary<string, SocketManager> Listeners = new ConcurrentDictionary<string, SocketManager>();

        public LocalSteamUser(ulong id, string name, string sharedDir = null)
        {
            Core = new LocalPlatformUser("steam", id, name, sharedDir);
            Core.Reset();
            stats = Core.ReadJson<Dictionary<string, int>>("stats.json") ?? new Dictionary<string, int>();
        }

        public SteamId Id => Core.Id;
        public string Name => Core.Name;

        public void RunCallbacks()
        {
            Pump();
            while (calls.TryDequeue(out var call)) call();
        }

        // An async call's result: ready in RunCallbacks, after the events the call raised (as Steam's call results are).
        internal System.Threading.Tasks.Task<T> After<T>(T value)
        {
            var result = new System.Threading.Tasks.TaskCompletionSource<T>();
            calls.Enqueue(() => result.SetResult(value));
            return result.Task;
        }

        public void Shutdown()
        {
            foreach (var m in Listeners.Values.ToList()) m.Close();
            foreach (var c in Conns.Values.Where(c => c.User == this).ToList()) CloseConn(c.Id);
            Core.LeaveAll();
        }

        internal void Pump()
        {
            lock (gate)
                foreach (var n in Core.Fetch()) Handle(n);
        }

        void Handle(Note n)
        {
            var lobby = new Lobby(n.Lobby, this);
            var who = new Friend(n.From, this);
            switch (n.Kind)
            {
                case "joined": calls.Enqueue(() => MemberJoined?.Invoke(lobby, who)); break;
                case "left": calls.Enqueue(() => MemberLeft?.Invoke(lobby, who)); break;
                case "chat": calls.Enqueue(() => Chat?.Invoke(lobby, who, n.Text)); break;
                case "data": calls.Enqueue(() => DataChanged?.Invoke(lobby)); break;
                // There is no friends list to click "join" in: an invite is taken up as it arrives.
                case "invite": calls.Enqueue(() => JoinRequested?.Invoke(lobby, n.From)); break;
                case "p2p":
                    if (accepted.Contains(n.From)) ready.Add((n.From, n.Channel, n.Data));
                    else
                    {
                        pending.Add((n.From, n.Channel, n.Data));
                        if (asked.Add(n.From)) calls.Enqueue(() => P2PRequest?.Invoke(n.From));
                    }
                    break;
                case "sock-connect":
                    if (!Listeners.TryGetValue(n.Text, out var sm))
                    {
                        Core.Post(n.From, new Note { Kind = "sock-closed", Peer = n.Conn });
                        break;
                    }
                    var c = NewConn(n.From);
                    c.PeerConn = n.Conn;
                    c.Server = sm;
                    calls.Enqueue(() => sm.OnConnecting(new Connection(c.Id), Info(c)));
                    break;
                case "sock-accept":
                    if (Find(n) is Conn a) { a.PeerConn = n.Conn; a.Open = true; }
                    break;
                case "sock-msg": Find(n)?.In.Enqueue(n.Data); break;
                case "sock-closed":
                    if (Find(n) is Conn d)
                    {
                        d.Gone = true;
                        d.Open = false;
                        if (d.Server != null) calls.Enqueue(() => d.Server.OnDisconnected(new Connection(d.Id), Info(d)));
                        else calls.Enqueue(() => d.Client.OnDisconnected(Info(d)));
                    }
                    break;
            }
        }

        // Lobbies
        public Lobby? CreateLobby(int maxMembers)
        {
            var lobby = new Lobby(Core.CreateLobby(maxMembers, false).Id, this);
            calls.Enqueue(() => Created?.Invoke(Result.OK, lobby));
            calls.Enqueue(() => Entered?.Invoke(lobby));
            return lobby;
        }

        public RoomEnter Join(SteamId id)
        {
            var r = new[] { RoomEnter.Success, RoomEnter.DoesntExist, RoomEnter.Full, RoomEnter.NotAllowed }[Core.Join(id)];
            if (r == RoomEnter.Success) calls.Enqueue(() => Entered?.Invoke(new Lobby(id, this)));
            return r;
        }

        public bool Invite(SteamId friend, SteamId lobby) => Core.Post(friend, new Note { Kind = "invite", Lobby = lobby });

        public LobbyQuery LobbyList => new LobbyQuery(this, new List<(string, string)>());

        // P2P: packets from a user whose session is not accepted wait, and ask once through P2PRequest.
        public bool SendP2P(SteamId to, byte[] data, int length = -1, int channel = 0)
        {
            lock (gate) accepted.Add(to);
            return Core.Post(to, new Note { Kind = "p2p", Data = length < 0 ? data : data.Take(length).ToArray(), Channel = channel });
        }

        public bool AcceptP2P(SteamId user)
        {
            lock (gate)
            {
                accepted.Add(user);
                ready.AddRange(pending.Where(p => p.Item1 == user));
                pending.RemoveAll(p => p.Item1 == user);
            }
            return true;
        }

        public bool CloseP2P(SteamId user)
        {
            lock (gate)
            {
                accepted.Remove(user);
                asked.Remove(user);
                pending.RemoveAll(p => p.Item1 == user);
                ready.RemoveAll(p => p.Item1 == user);
            }
            return true;
        }

        public bool IsP2PAvailable(int channel = 0)
        {
            Pump();
            lock (gate) return ready.Any(p => p.Item2 == channel);
        }

        public P2Packet? ReadP2P(int channel = 0)
        {
            Pump();
            lock (gate)
            {
                int i = ready.FindIndex(p => p.Item2 == channel);
                if (i < 0) return null;
                var p = ready[i];
                ready.RemoveAt(i);
                return new P2Packet { SteamId = p.Item1, Data = p.Item3 };
            }
        }

        // Sockets: a connection is a handle (its Id) into this process-wide table.
        internal sealed class Conn
        {
            public uint Id, PeerConn;
            public ulong Peer;
            public bool Open, Gone;
            public long UserData;
            public long Count;
            public LocalSteamUser User;
            public SocketManager Server;
            public ConnectionManager Client;
            public readonly ConcurrentQueue<byte[]> In = new ConcurrentQueue<byte[]>();
        }

        internal static readonly ConcurrentDictionary<uint, Conn> Conns = new ConcurrentDictionary<uint, Conn>();
        static int lastConn;

        Conn NewConn(ulong peer)
        {
            var c = new Conn { Id = (uint)System.Threading.Interlocked.Increment(ref lastConn), Peer = peer, User = this };
            Conns[c.Id] = c;
            return c;
        }

        Conn Find(Note n) => Conns.Values.FirstOrDefault(c => c.User == this && c.Peer == n.From && (n.Peer != 0 ? c.Id == n.Peer : c.PeerConn == n.Conn));

        static ConnectionInfo Info(Conn c) => new ConnectionInfo { Identity = new NetIdentity(c.Peer) };

        string PortFile(int port) => Path.Combine(Core.Root, "ports", port.ToString());

        // A relay socket listens on a virtual port of this user; a normal one on a port of this machine.
        public T Listen<T>(int port, bool relay = true) where T : SocketManager, new()
        {
            var m = new T { User = this, Key = (relay ? "relay" : "ip") + port, Port = relay ? -1 : port };
            Listeners[m.Key] = m;
            if (m.Port >= 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PortFile(port)));
                LocalPlatformUser.WriteAtomic(PortFile(port), System.Text.Encoding.UTF8.GetBytes(Id.Value.ToString()));
            }
            return m;
        }

        internal void Unlisten(SocketManager m)
        {
            Listeners.TryRemove(m.Key, out _);
            if (m.Port >= 0 && File.Exists(PortFile(m.Port)) && File.ReadAllText(PortFile(m.Port)) == Id.Value.ToString())
                File.Delete(PortFile(m.Port));
            foreach (var c in Conns.Values.Where(c => c.Server == m).ToList()) CloseConn(c.Id);
        }

        // A normal (IP) connect finds the listening user through the port file of this machine.
        public T Connect<T>(SteamId server, int port, bool relay = true) where T : ConnectionManager, new()
        {
            string kind = relay ? "relay" : "ip";
            if (!relay) server = File.Exists(PortFile(port)) ? ulong.Parse(File.ReadAllText(PortFile(port))) : 0;
            var m = new T();
            var c = NewConn(server);
            c.Client = m;
            m.Connection = new Connection(c.Id);
            if (server.Value == 0 || !Core.Post(server, new Note { Kind = "sock-connect", Text = kind + port, Conn = c.Id }))
            {
                c.Gone = true;
                calls.Enqueue(() => m.OnDisconnected(Info(c)));
            }
            return m;
        }

        internal static Result AcceptConn(uint id)
        {
            if (!Conns.TryGetValue(id, out var c) || c.Server == null || c.Gone) return Result.InvalidParam;
            if (!c.Open)
            {
                c.Open = true;
                c.Server.Change(l => l.Add(new Connection(id)));
                c.User.Core.Post(c.Peer, new Note { Kind = "sock-accept", Conn = c.Id, Peer = c.PeerConn });
            }
            return Result.OK;
        }

        internal static bool CloseConn(uint id)
        {
            if (!Conns.TryRemove(id, out var c)) return false;
            c.Open = false;
            if (!c.Gone && c.Peer != 0) c.User.Core.Post(c.Peer, new Note { Kind = "sock-closed", Conn = c.Id, Peer = c.PeerConn });
            c.Server?.Change(l => l.RemoveAll(x => x.Id == id));
            return true;
        }

        internal static Result SendConn(uint id, byte[] data)
        {
            if (!Conns.TryGetValue(id, out var c)) return Result.InvalidParam;
            if (c.Gone) return Result.NoConnection;
            return c.User.Core.Post(c.Peer, new Note { Kind = "sock-msg", Conn = c.Id, Peer = c.PeerConn, Data = data }) ? Result.OK : Result.NoConnection;
        }

        internal static long UserDataOf(uint id) => Conns.TryGetValue(id, out var c) ? c.UserData : -1;
        internal static void SetUserData(uint id, long v) { if (Conns.TryGetValue(id, out var c)) c.UserData = v; }

        internal static void PumpFor(uint id)
        {
            if (Conns.TryGetValue(id, out var c)) c.User.Pump();
        }

        // Hands the waiting messages of an open connection to the callback; returns how many.
        internal static int Deliver(uint id, int max, Action<Conn, IntPtr, int> onMessage)
        {
            if (!Conns.TryGetValue(id, out var c)) return 0;
            int n = 0;
            while (c.Open && n < max && c.In.TryDequeue(out var d))
            {
                var p = System.Runtime.InteropServices.Marshal.AllocHGlobal(Math.Max(d.Length, 1));
                try
                {
                    System.Runtime.InteropServices.Marshal.Copy(d, 0, p, d.Length);
                    c.Count++;
                    onMessage(c, p, d.Length);
                }
                finally { System.Runtime.InteropServices.Marshal.FreeHGlobal(p); }
                n++;
            }
            return n;
        }

        // Remote storage: files under the user's folder, names relative to it.
        string Remote => Directory.CreateDirectory(Path.Combine(Core.Home, "remote")).FullName;

        string RemotePath(string name)
        {
            var p = name == null ? null : Path.GetFullPath(Path.Combine(Remote, name));
            return p != null && p.StartsWith(Remote + Path.DirectorySeparatorChar) ? p : null;
        }

        public IEnumerable<string> Files => Directory.GetFiles(Remote, "*", SearchOption.AllDirectories)
            .Where(f => !f.EndsWith(".~tmp")).Select(f => Path.GetRelativePath(Remote, f).Replace('\\', '/')).ToList();

        public bool FileWrite(string name, byte[] data)
        {
            var p = RemotePath(name);
            if (p == null || data == null) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            LocalPlatformUser.WriteAtomic(p, data);
            return true;
        }

        public byte[] FileRead(string name) => RemotePath(name) is string p && File.Exists(p) ? File.ReadAllBytes(p) : null;

        public bool FileDelete(string name)
        {
            var p = RemotePath(name);
            if (p == null || !File.Exists(p)) return false;
            File.Delete(p);
            return true;
        }

        public DateTime FileTime(string name) => RemotePath(name) is string p && File.Exists(p) ? File.GetLastWriteTime(p) : default;

        // Stats: kept in memory, written to the user's stats.json by StoreStats.
        public bool AddStat(string name, int amount = 1)
        {
            // Any stat name is accepted here and created at zero on first use, unlike Steam, where
            // a stat that is not defined for the app makes the call return false.
            lock (stats) stats[name] = GetStatInt(name) + amount;
            return true;
        }

        public bool SetStat(string name, int value)
        {
            // Any name is stored as given and the call always returns true; Steam returns false
            // for a stat the app does not define.
            lock (stats) stats[name] = value;
            return true;
        }

        public int GetStatInt(string name)
        {
            lock (stats) return stats.TryGetValue(name, out var v) ? v : 0;
        }

        public bool StoreStats()
        {
            // All stats held in memory are written straight to the user's stats.json and true is
            // returned at once; nothing is sent to a server.
            lock (stats) Core.WriteJson("stats.json", stats);
            return true;
        }
    }
}
