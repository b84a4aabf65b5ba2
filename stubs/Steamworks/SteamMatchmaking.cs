// Stand-in for the Steamworks API's matchmaking (Facepunch.Steamworks SteamMatchmaking, Lobby, LobbyQuery):
// lobbies are files in the shared folder of this machine (see LocalPlatformUser), so players in other
// processes here see them, join, chat and read each other's data. Only the owner may change lobby data,
// limits and visibility; a new lobby is unlisted until SetPublic; a lobby everyone left is gone. Events are
// raised by SteamClient.RunCallbacks, which then completes the create and join tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalPlatform;
using Steamworks.Data;

namespace Steamworks
{
    public enum Result { None, OK, Fail, NoConnection, InvalidParam }
    public enum RoomEnter { Success = 1, DoesntExist, NotAllowed, Full, Error }

    public static class SteamMatchmaking
    {
        /// <summary>
        /// OnLobbyMemberDisconnected is never raised in this stub, because Bind wires up only the
        /// other events. Steam raises it when a member drops out of the lobby without leaving.
        /// </summary>
        public static event Action<Lobby, Friend> OnLobbyMemberJoined, OnLobbyMemberLeave, OnLobbyMemberDisconnected;
        public static event Action<Lobby, Friend, string> OnChatMessage;
        public static event Action<Lobby> OnLobbyDataChanged, OnLobbyEntered;
        public static event Action<Result, Lobby> OnLobbyCreated;

        internal static void Bind(LocalSteamUser u)
        {
            u.MemberJoined = (l, f) => OnLobbyMemberJoined?.Invoke(l, f);
            u.MemberLeft = (l, f) => OnLobbyMemberLeave?.Invoke(l, f);
            u.Chat = (l, f, m) => OnChatMessage?.Invoke(l, f, m);
            u.DataChanged = l => OnLobbyDataChanged?.Invoke(l);
            u.Entered = l => OnLobbyEntered?.Invoke(l);
            u.Created = (r, l) => OnLobbyCreated?.Invoke(r, l);
        }

        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100) => SteamClient.Me.After(SteamClient.Me.CreateLobby(maxMembers));

        public static Task<Lobby?> JoinLobbyAsync(SteamId lobbyId) =>
            SteamClient.Me.After(SteamClient.Me.Join(lobbyId) == RoomEnter.Success ? new Lobby(lobbyId, SteamClient.Me) : (Lobby?)null);

        public static LobbyQuery LobbyList => SteamClient.Me.LobbyList;
    }
}

namespace Steamworks.Data
{
    public struct Lobby
    {
        internal LocalSteamUser U;
        public SteamId Id { get; internal set; }

        internal Lobby(SteamId id, LocalSteamUser user) { Id = id; U = user; }

        LobbyState S => U?.Core.Lobby(Id);
        LobbyState Edit(Action<LobbyState> edit)
        {
            ulong me = U.Id;
            return U.Core.Edit(Id, s => { if (s.Owner == me) edit(s); return s.Owner == me; });
        }

        bool OwnerEdit(Action<LobbyState> edit) => Edit(edit) != null;

        bool EditData(Action<LobbyState> edit)
        {
            var s = Edit(edit);
            if (s != null) U.Core.Tell(s, new Note { Kind = "data" }, true);
            return s != null;
        }
        static string Get(Dictionary<string, string> d, string key) => d != null && d.TryGetValue(key, out var v) ? v : "";

        public string GetData(string key) => Get(S?.Data, key);

        public bool SetData(string key, string value) => EditData(s => s.Data[key] = value);
        public bool DeleteData(string key) => EditData(s => s.Data.Remove(key));

        public string GetMemberData(Friend member, string key) => Get(S?.Member(member.Id)?.Data, key);
        public void SetMemberData(string key, string value) => U.Core.SetMemberData(Id, key, value);

        public IEnumerable<Friend> Members
        {
            // The members are copied into a list when the property is read. Facepunch instead
            // yields each member from Steam while the sequence is being enumerated.
            get { var u = U; return (S?.Members ?? new List<LobbyMember>()).Select(m => new Friend(m.Id, u)).ToList(); }
        }

        public int MemberCount => S?.Members.Count ?? 0;

        public int MaxMembers
        {
            get => S?.MaxMembers ?? 0;
            set => OwnerEdit(s => s.MaxMembers = value);
        }

        public Friend Owner => new Friend(S?.Owner ?? 0, U);
        public bool IsOwnedBy(SteamId k) => S?.Owner == k.Value;
        public Task<RoomEnter> Join() => U.After(U.Join(Id));
        public void Leave() => U.Core.Leave(Id);

        public bool SendChatString(string message)
        {
            var s = S;
            if (s?.Member(U.Id) == null) return false;
            U.Core.Tell(s, new Note { Kind = "chat", Text = message }, true);
            return true;
        }

        public bool SetJoinable(bool b) => OwnerEdit(s => s.Joinable = b);
        public bool SetPublic() => OwnerEdit(s => s.Public = true);
        public bool SetPrivate() => OwnerEdit(s => s.Public = false);
        public override string ToString() => Id.ToString();
    }

    // A list query: the listed, joinable lobbies whose data matches every key/value filter.
    public struct LobbyQuery
    {
        readonly LocalSteamUser u;
        readonly List<(string, string)> filters;

        internal LobbyQuery(LocalSteamUser user, List<(string, string)> f) { u = user; filters = f; }

        public LobbyQuery WithKeyValue(string key, string value) => new LobbyQuery(u, new List<(string, string)>(filters) { (key, value) });

        public Task<Lobby[]> RequestAsync()
        {
            var user = u;
            // When no lobby matches, this stub returns an empty array. Facepunch's RequestAsync
            // returns null in that case.
            return Task.FromResult(user.Core.Query(filters).Take(50).Select(s => new Lobby(s.Id, user)).ToArray());
        }
    }
}
