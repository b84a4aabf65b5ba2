// Stand-in for the STOVE matchmaking SDK (Stove.PCSDK.NET.Matchmaking): lobbies, lobby and user data, chat
// and lobby binary data between player processes on this machine, through the shared folder (see
// LocalPlatformUser), signed in as the STOVE user of StovePC. Every answer and event comes through
// StoveMatchSDK.Callback on RunCallback. The static StoveMatchSDK acts through one StoveMatchClient; a test
// can make another with `new StoveMatchClient(new LocalPlatformUser("stove", id, name, dir), new StoveMatchCallback())`.
// A joiner gets EventJoinLobby and then EventUpdateLobbyUser for each member; the others get EventUserJoin.
// A creator gets EventCreateLobby and then EventUpdateLobbyUser for itself, the owner.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using LocalPlatform;

namespace Stove.PCSDK.NET.Matchmaking
{
    public enum StovePCMatchmakingResult { STOVE_MATCHMAKING_OK, STOVE_MATCHMAKING_FAIL }
    public enum StovePCMatchmakingAffiliation { Member, Admin }
    public enum StovePCMatchmakingComparisonType { Equal }

    public class StovePCMatchmakingError
    {
        public StovePCMatchmakingResult result;
        public string message;
    }

    public class StovePCMatchmakingMetadata { public string key, value; }

    public class StovePCMatchmakingLobby
    {
        public string lobby;
        public int createAt, maxUsers, currentUsers;
        public StovePCMatchmakingMetadata[] metaData;
    }

    public class StovePCMatchmakingCreateLobby { public StovePCMatchmakingLobby lobby; }

    public class StovePCMatchmakingJoinLobby
    {
        public string lobby;
        public int maxUser;
        public StovePCMatchmakingMetadata[] lobbyDataArray;
    }

    public class StovePCMatchmakingLeaveLobby { }
    public class StovePCMatchmakingGetLobbyData { }
    public class StovePCMatchmakingGetLobbyUserList { }
    public class StovePCMatchmakingSetLobbyData { }
    public class StovePCMatchmakingStartGame { }
    public class StovePCMatchmakingUpdateLobbyData { public StovePCMatchmakingMetadata[] lobbyDataArray; }

    public class StovePCMatchmakingRequestLobbyList
    {
        public StovePCMatchmakingLobby[] lobbyDataArray;
        public int pageOffset, pageCount;
    }

    public class StovePCMatchmakingLobbyUser
    {
        public ulong UID;
        public string nickname;
        public StovePCMatchmakingAffiliation affiliation;
        public StovePCMatchmakingMetadata[] userDataArray;
    }

    public class StovePCMatchmakingUserJoin : StovePCMatchmakingLobbyUser { }
    public class StovePCMatchmakingUpdateLobbyUser : StovePCMatchmakingLobbyUser { }

    public class StovePCMatchmakingUserLeave
    {
        public ulong UID;
        public string nickname;
    }

    public class StovePCMatchmakingRecvLobbyMessage
    {
        public string lobby, fromNickname, message;
        public ulong fromUID;
    }

    public class StovePCMatchmakingSendLobbyMessage
    {
        public string lobby, toNickname, message;
        public ulong toUID;
    }

    public class StovePCMatchmakingRecvLobbyBinarydata
    {
        public string lobby;
        public ulong fromUID;
        public byte[] binarydata;
    }

    public class StovePCMatchmakingSendLobbyBinarydata { public byte[] binarydata; }

    public class StoveMatchCallback
    {
        public Action<StovePCMatchmakingError> EventConnect;
        public Action<StovePCMatchmakingError, StovePCMatchmakingCreateLobby> EventCreateLobby;
        public Action<StovePCMatchmakingError, StovePCMatchmakingJoinLobby> EventJoinLobby;
        public Action<StovePCMatchmakingError, StovePCMatchmakingLeaveLobby> EventLeaveLobby;
        public Action<StovePCMatchmakingError, StovePCMatchmakingRequestLobbyList> EventRequestLobbyList;
        public Action<StovePCMatchmakingError, StovePCMatchmakingGetLobbyUserList> EventGetLobbyUserList;
        public Action<StovePCMatchmakingError, StovePCMatchmakingGetLobbyData> EventGetLobbyData;
        public Action<StovePCMatchmakingError, StovePCMatchmakingSetLobbyData> EventSetLobbyData;
        public Action<StovePCMatchmakingError, StovePCMatchmakingUpdateLobbyData> EventUpdateLobbyData;
        public Action<StovePCMatchmakingError, StovePCMatchmakingUpdateLobbyUser> EventUpdateLobbyUser;
        public Action<StovePCMatchmakingError, StovePCMatchmakingUserJoin> EventUserJoin;
        public Action<StovePCMatchmakingError, StovePCMatchmakingUserLeave> EventUserLeave;
        public Action<StovePCMatchmakingError, StovePCMatchmakingRecvLobbyMessage> EventRecvLobbyMessage;
        public Action<StovePCMatchmakingError, StovePCMatchmakingSendLobbyMessage> EventSendLobbyMessage;
        public Action<StovePCMatchmakingError, StovePCMatchmakingRecvLobbyBinarydata> EventRecvLobbyBinarydata;
        public Action<StovePCMatchmakingError, StovePCMatchmakingSendLobbyBinarydata> EventSendLobbyBinarydata;
        public Action<StovePCMatchmakingError, StovePCMatchmakingStartGame> EventStartGame;
    }

    public class StoveMatchClient
    {
        public readonly LocalPlatformUser Core;
        public readonly StoveMatchCallback Callback;
        readonly ConcurrentQueue<Action> calls = new ConcurrentQueue<Action>();
        readonly List<(string, string)> filters = new List<(string, string)>();
        bool connected;

        public StoveMatchClient(LocalPlatformUser core, StoveMatchCallback callback)
        {
            Core = core;
            Callback = callback;
        }

        static StovePCMatchmakingError Ok => new StovePCMatchmakingError { result = StovePCMatchmakingResult.STOVE_MATCHMAKING_OK, message = "" };
        static StovePCMatchmakingError Fail(string why) => new StovePCMatchmakingError { result = StovePCMatchmakingResult.STOVE_MATCHMAKING_FAIL, message = why };

        void Raise<T>(Func<StoveMatchCallback, Action<StovePCMatchmakingError, T>> ev, StovePCMatchmakingError e, T arg) =>
            calls.Enqueue(() => ev(Callback)?.Invoke(e, arg));

        static StovePCMatchmakingMetadata[] Meta(Dictionary<string, string> d) =>
            d.Select(p => new StovePCMatchmakingMetadata { key = p.Key, value = p.Value }).ToArray();

        static T User<T>(LobbyState s, LobbyMember m) where T : StovePCMatchmakingLobbyUser, new() => new T
        {
            UID = m.Id, nickname = m.Name, userDataArray = Meta(m.Data),
            affiliation = s.Owner == m.Id ? StovePCMatchmakingAffiliation.Admin : StovePCMatchmakingAffiliation.Member
        };

        static StovePCMatchmakingLobby ToLobby(LobbyState s) => new StovePCMatchmakingLobby
        {
            lobby = s.Id.ToString(), createAt = (int)new DateTimeOffset(s.Created, TimeSpan.Zero).ToUnixTimeSeconds(),
            maxUsers = s.MaxMembers, currentUsers = s.Members.Count, metaData = Meta(s.Data)
        };

        // Edits a lobby this user is in.
        LobbyState Edit(string lobby, Func<LobbyState, bool> edit) =>
            ulong.TryParse(lobby, out var id) ? Core.Edit(id, s => s.Member(Core.Id) != null && edit(s)) : null;

        public void Connect(string nickname)
        {
            if (!connected) Core.Reset();
            connected = true;
            calls.Enqueue(() => Callback.EventConnect?.Invoke(Ok));
        }

        public void Disconnect()
        {
            if (connected) Core.LeaveAll();
            connected = false;
        }

        /// <summary>
        /// The title and password are not stored, so the lobby has no title. Because JoinLobby also
        /// ignores its password, anyone here can join with any password, whereas a STOVE lobby
        /// password limits who may join.
        /// </summary>
        public void CreateLobby(string title, string password, int maxUser)
        {
            if (!connected)
            {
                Raise(c => c.EventCreateLobby, Fail("not connected"), new StovePCMatchmakingCreateLobby());
                return;
            }
            var s = Core.CreateLobby(maxUser, true);
            Raise(c => c.EventCreateLobby, Ok, new StovePCMatchmakingCreateLobby { lobby = ToLobby(s) });
            Raise(c => c.EventUpdateLobbyUser, Ok, User<StovePCMatchmakingUpdateLobbyUser>(s, s.Member(Core.Id)));
        }

        public void JoinLobby(string lobby, string password)
        {
            ulong id = 0;
            int r = !connected ? -1 : !ulong.TryParse(lobby, out id) ? 1 : Core.Join(id);
            var s = r == 0 ? Core.Lobby(id) : null;
            if (s == null)
            {
                Raise(c => c.EventJoinLobby, Fail(new[] { "not connected", "no such lobby", "no such lobby", "lobby is full", "lobby is closed" }[r + 1]), new StovePCMatchmakingJoinLobby { lobby = lobby });
                return;
            }
            Raise(c => c.EventJoinLobby, Ok, new StovePCMatchmakingJoinLobby { lobby = lobby, maxUser = s.MaxMembers, lobbyDataArray = Meta(s.Data) });
            foreach (var m in s.Members) Raise(c => c.EventUpdateLobbyUser, Ok, User<StovePCMatchmakingUpdateLobbyUser>(s, m));
        }

        public void LeaveLobby(string lobby)
        {
            bool left = ulong.TryParse(lobby, out var id) && Core.Leave(id);
            Raise(c => c.EventLeaveLobby, left ? Ok : Fail("not in the lobby"), new StovePCMatchmakingLeaveLobby());
        }

        public void AddRequestLobbyListFilter(string key, string value, StovePCMatchmakingComparisonType comparison) => filters.Add((key, value));

        public void RequestLobbyList(int pageOffset, int pageCount)
        {
            var found = connected ? Core.Query(filters).Skip(pageOffset).Take(pageCount).Select(ToLobby).ToArray() : new StovePCMatchmakingLobby[0];
            filters.Clear();
            Raise(c => c.EventRequestLobbyList, connected ? Ok : Fail("not connected"),
                new StovePCMatchmakingRequestLobbyList { lobbyDataArray = found, pageOffset = pageOffset, pageCount = pageCount });
        }

        public void SetLobbyData(string lobby, string key, string value)
        {
            var s = Edit(lobby, s => { s.Data[key] = value; return true; });
            Raise(c => c.EventSetLobbyData, s != null ? Ok : Fail("not in the lobby"), new StovePCMatchmakingSetLobbyData());
            if (s != null) Core.Tell(s, new Note { Kind = "data" }, true);
        }

        public void SetLobbyUserdata(string lobby, string key, string value)
        {
            if (ulong.TryParse(lobby, out var id) && Core.SetMemberData(id, key, value) && Core.Lobby(id) is LobbyState s)
                Core.Tell(s, new Note { Kind = "user", Who = Core.Id }, true);
        }

        public void SendLobbyMsg(string lobby, string message, string extra)
        {
            var s = ulong.TryParse(lobby, out var id) ? Core.Lobby(id) : null;
            if (s?.Member(Core.Id) == null) return;
            Raise(c => c.EventSendLobbyMessage, Ok, new StovePCMatchmakingSendLobbyMessage { lobby = lobby, toUID = Core.Id, toNickname = Core.Name, message = message });
            Core.Tell(s, new Note { Kind = "chat", Text = message }, false);
        }

        public void SendLobbyBinarydata(string lobby, byte[] data, string extra)
        {
            var s = ulong.TryParse(lobby, out var id) ? Core.Lobby(id) : null;
            bool member = s?.Member(Core.Id) != null;
            if (member) Core.Tell(s, new Note { Kind = "bin", Data = data }, false);
            Raise(c => c.EventSendLobbyBinarydata, member ? Ok : Fail("not in the lobby"), new StovePCMatchmakingSendLobbyBinarydata { binarydata = data });
        }

        // A started game takes the lobby off the list until EndGame.
        public void StartGame(string lobby, string gameId, int port)
        {
            var s = Edit(lobby, s => { s.Joinable = false; return true; });
            if (s != null) Core.Tell(s, new Note { Kind = "start" }, true);
            else Raise(c => c.EventStartGame, Fail("not in the lobby"), new StovePCMatchmakingStartGame());
        }

        public void EndGame(string lobby, string result, int code) => Edit(lobby, s => { s.Joinable = true; return true; });

        public void RunCallback()
        {
            foreach (var n in Core.Fetch())
            {
                var s = Core.Lobby(n.Lobby);
                string lobby = n.Lobby.ToString();
                switch (n.Kind)
                {
                    case "joined":
                        if (s?.Member(n.From) is LobbyMember j) Raise(c => c.EventUserJoin, Ok, User<StovePCMatchmakingUserJoin>(s, j));
                        break;
                    case "user":
                        if (s?.Member(n.Who) is LobbyMember u) Raise(c => c.EventUpdateLobbyUser, Ok, User<StovePCMatchmakingUpdateLobbyUser>(s, u));
                        break;
                    case "left": Raise(c => c.EventUserLeave, Ok, new StovePCMatchmakingUserLeave { UID = n.From, nickname = n.Name }); break;
                    case "data":
                        if (s != null) Raise(c => c.EventUpdateLobbyData, Ok, new StovePCMatchmakingUpdateLobbyData { lobbyDataArray = Meta(s.Data) });
                        break;
                    case "chat":
                        Raise(c => c.EventRecvLobbyMessage, Ok, new StovePCMatchmakingRecvLobbyMessage { lobby = lobby, fromUID = n.From, fromNickname = n.Name, message = n.Text });
                        break;
                    case "bin":
                        Raise(c => c.EventRecvLobbyBinarydata, Ok, new StovePCMatchmakingRecvLobbyBinarydata { lobby = lobby, fromUID = n.From, binarydata = n.Data });
                        break;
                    case "start": Raise(c => c.EventStartGame, Ok, new StovePCMatchmakingStartGame()); break;
                }
            }
            while (calls.TryDequeue(out var call)) call();
        }
    }

    public static class StoveMatchSDK
    {
        public static int LogLevel;
        public static readonly StoveMatchCallback Callback = new StoveMatchCallback();
        public static StoveMatchClient Client { get; private set; }

        public static bool Initialize()
        {
            if (Client != null) return true;
            try { Client = new StoveMatchClient(StovePC.SignIn(), Callback); }
            catch (FormatException) { return false; }
            return true;
        }

        public static void UnInitialize()
        {
            Client?.Disconnect();
            Client = null;
        }

        public static void RunCallback() => Client?.RunCallback();
        public static void Connect(string nickname) => Client?.Connect(nickname);
        public static void Disconnect() => Client?.Disconnect();
        public static void CreateLobby(string title, string password, int maxUser) => Client?.CreateLobby(title, password, maxUser);
        public static void JoinLobby(string lobby, string password) => Client?.JoinLobby(lobby, password);
        public static void LeaveLobby(string lobby) => Client?.LeaveLobby(lobby);
        public static void AddRequestLobbyListFilter(string key, string value, StovePCMatchmakingComparisonType comparison) => Client?.AddRequestLobbyListFilter(key, value, comparison);
        public static void RequestLobbyList(int pageOffset, int pageCount) => Client?.RequestLobbyList(pageOffset, pageCount);
        public static void SetLobbyData(string lobby, string key, string value) => Client?.SetLobbyData(lobby, key, value);
        public static void SetLobbyUserdata(string lobby, string key, string value) => Client?.SetLobbyUserdata(lobby, key, value);
        public static void SendLobbyMsg(string lobby, string message, string extra) => Client?.SendLobbyMsg(lobby, message, extra);
        public static void SendLobbyBinarydata(string lobby, byte[] data, string extra) => Client?.SendLobbyBinarydata(lobby, data, extra);
        public static void StartGame(string lobby, string gameId, int port) => Client?.StartGame(lobby, gameId, port);
        public static void EndGame(string lobby, string result, int code) => Client?.EndGame(lobby, result, code);
    }
}
