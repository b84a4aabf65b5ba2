// Stand-in for the Steamworks API (Facepunch.Steamworks): SteamClient signs in a local user, name from the
// setting STEAM_USER_NAME (default the OS user name) and id from STEAM_USER_ID (default derived from the
// name); the static classes here act as that user (see LocalSteamUser). There is no overlay and no
// on-screen keyboard: the invite overlay takes the friend's id from a setting or standard input, the
// keyboard reports that nothing was shown.
using System;
using System.Collections.Generic;
using System.Threading;
using LocalPlatform;

namespace Facepunch.Steamworks
{
    // SteamworksHandler.cs imports this namespace; the types live in Steamworks.
    internal static class NamespaceMarker { }
}

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;
        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static implicit operator ulong(SteamId id) => id.Value;
        public override string ToString() => Value.ToString();
    }

    public struct Friend
    {
        public SteamId Id;
        internal LocalSteamUser U;

        public Friend(SteamId steamid) : this(steamid, SteamClient.User) { }
        internal Friend(SteamId id, LocalSteamUser user) { Id = id; U = user; }

        public bool IsMe => U != null && Id.Value == U.Id.Value;
        public string Name => U?.Core.NameOf(Id) ?? Id.ToString();
        public override string ToString() => $"{Name} ({Id})";
    }

    public static class SteamClient
    {
        public static LocalSteamUser User { get; private set; }

        internal static LocalSteamUser Me => User ?? throw new InvalidOperationException("Steam is not initialized (SteamClient.Init)");

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (User != null) throw new InvalidOperationException("SteamClient.Init called while already initialized");
            var (name, id) = LocalPlatformUser.Account("STEAM_USER_NAME", "STEAM_USER_ID", 76561197960265728UL);
            var user = new LocalSteamUser(id, name);
            SteamMatchmaking.Bind(user);
            user.P2PRequest = u => SteamNetworking.OnP2PSessionRequest?.Invoke(u);
            user.JoinRequested = (l, f) => SteamFriends.JoinRequested(l, f);
            User = user;
            Console.WriteLine($"[Steam] signed in as {name} ({id}), app {appid}");
            if (asyncCallbacks)
                new Thread(() => { while (User == user) { user.RunCallbacks(); Thread.Sleep(16); } }) { IsBackground = true }.Start();
        }

        public static bool IsValid => User != null;
        public static bool IsLoggedOn => User != null;
        public static string Name => Me.Name;
        public static SteamId SteamId => Me.Id;

        public static void RunCallbacks() => User?.RunCallbacks();

        public static void Shutdown()
        {
            User?.Shutdown();
            User = null;
        }
    }

    public static class SteamFriends
    {
        public static event Action<Data.Lobby, SteamId> OnGameLobbyJoinRequested;

        internal static void JoinRequested(Data.Lobby lobby, SteamId friend) => OnGameLobbyJoinRequested?.Invoke(lobby, friend);

        // There is no overlay: the friend to invite is the Steam id in the setting STEAM_INVITE or, when it is
        // unset, one line read from standard input; an empty answer invites nobody.
        public static void OpenGameInviteOverlay(SteamId lobby)
        {
            var friend = Environment.GetEnvironmentVariable("STEAM_INVITE");
            if (friend == null)
            {
                Console.WriteLine($"[Steam] invite to lobby {lobby}: friend's Steam id?");
                friend = Console.In.ReadLine();
            }
            if (ulong.TryParse(friend?.Trim(), out var id)) SteamClient.Me.Invite(id, lobby);
        }
    }

    public enum GamepadTextInputMode { Normal, Password }
    public enum GamepadTextInputLineMode { SingleLine, MultipleLines }

    public static class SteamUtils
    {
        public static bool ShowGamepadTextInput(GamepadTextInputMode inputMode, GamepadTextInputLineMode lineInputMode, string description, int maxChars, string existingText = "") => false;

        // No text-input dialog is ever shown, so nothing has been entered.
        public static string GetEnteredGamepadText() => string.Empty;
    }

    public static class SteamNetworkingUtils
    {
        // Kept for the caller; the local transport has no send buffer to size.
        public static int SendBufferSize { get; set; } = 512 * 1024;
    }

    public static class SteamRemoteStorage
    {
        public static IEnumerable<string> Files => SteamClient.Me.Files;
        public static bool FileWrite(string filename, byte[] data) => SteamClient.Me.FileWrite(filename, data);
        public static byte[] FileRead(string filename) => SteamClient.Me.FileRead(filename);
        public static bool FileDelete(string filename) => SteamClient.Me.FileDelete(filename);
        public static DateTime FileTime(string filename) => SteamClient.Me.FileTime(filename);
    }

    public static class SteamUserStats
    {
        public static bool AddStat(string name, int amount = 1) => SteamClient.Me.AddStat(name, amount);
        public static bool SetStat(string name, int value) => SteamClient.Me.SetStat(name, value);
        public static int GetStatInt(string name) => SteamClient.Me.GetStatInt(name);
        public static bool StoreStats() => SteamClient.Me.StoreStats();
    }
}
