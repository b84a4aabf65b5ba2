using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LocalPlatform;
using Steamworks;
using Steamworks.Data;
using Stove.PCSDK.NET;
using Stove.PCSDK.NET.Matchmaking;
using Xunit;

public class PlatformTests
{
    internal static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "platform-test-" + Guid.NewGuid().ToString("N"))).FullName;

    static byte[] Copy(IntPtr data, int size)
    {
        var b = new byte[size];
        Marshal.Copy(data, b, 0, size);
        return b;
    }

    class Sock : SocketManager
    {
        public List<byte[]> Got = new List<byte[]>();
        public override void OnMessage(Connection c, NetIdentity id, IntPtr data, int size, long n, long t, int ch) => Got.Add(Copy(data, size));
    }

    class Client : ConnectionManager
    {
        public List<byte[]> Got = new List<byte[]>();
        public override void OnMessage(IntPtr data, int size, long n, long t, int ch) => Got.Add(Copy(data, size));
    }

    [Fact]
    public async Task TwoSteamUsersShareALobbyChatAndExchangePackets()
    {
        var dir = TempDir();
        var ann = new LocalSteamUser(1001, "Ann", dir);
        var bob = new LocalSteamUser(1002, "Bob", dir);
        var events = new List<string>();
        ann.MemberJoined = (l, f) => events.Add("joined " + f.Name);
        ann.MemberLeft = (l, f) => events.Add("left " + f.Name);
        ann.Chat = (l, f, m) => events.Add(f.Name + ": " + m);
        bob.DataChanged = l => events.Add("data " + l.GetData("Title"));
        bob.P2PRequest = id => bob.AcceptP2P(id);

        var lobby = ann.CreateLobby(2).Value;
        lobby.SetData("GameType", "SingleMatch");
        Assert.Empty(await bob.LobbyList.RequestAsync());
        lobby.SetPublic();
        Assert.Empty(await bob.LobbyList.WithKeyValue("GameType", "League").RequestAsync());
        var found = (await bob.LobbyList.WithKeyValue("GameType", "SingleMatch").RequestAsync()).Single();
        Assert.Equal(lobby.Id.Value, found.Id.Value);
        var join = found.Join();
        bob.RunCallbacks();
        Assert.Equal(RoomEnter.Success, await join);
        Assert.Equal(RoomEnter.Full, new LocalSteamUser(1003, "Cy", dir).Join(lobby.Id));

        found.SetMemberData("IsReady", "yes");
        Assert.False(found.SetData("Title", "mine"));
        lobby.SetData("Title", "Cup");
        found.SendChatString("hi");
        ann.SendP2P(bob.Id, new byte[] { 1, 2, 3 });
        ann.RunCallbacks();
        bob.RunCallbacks();
        Assert.Equal(new[] { "joined Bob", "Bob: hi", "data Cup" }, events);
        Assert.Equal("yes", lobby.GetMemberData(lobby.Members.Single(m => !m.IsMe), "IsReady"));
        Assert.Equal(new byte[] { 1, 2, 3 }, bob.ReadP2P().Value.Data);

        var server = ann.Listen<Sock>(0);
        var client = bob.Connect<Client>(ann.Id, 0);
        client.Connection.SendMessage(new byte[] { 7 });
        ann.RunCallbacks();
        server.Receive();
        server.Connected.Single().SendMessage(new byte[] { 8 });
        client.Receive();
        Assert.Equal(new byte[] { 7 }, server.Got.Single());
        Assert.Equal(new byte[] { 8 }, client.Got.Single());
        client.Close();
        ann.RunCallbacks();
        Assert.Empty(server.Connected);

        found.Leave();
        ann.RunCallbacks();
        Assert.Equal("left Bob", events.Last());
        lobby.Leave();
        Assert.Null(ann.Core.Lobby(lobby.Id));
    }

    [Fact]
    public void StoveUsersMeetInALobby()
    {
        var dir = TempDir();
        var ann = new StoveMatchClient(new LocalPlatformUser("stove", 11, "Ann", dir), new StoveMatchCallback());
        var bob = new StoveMatchClient(new LocalPlatformUser("stove", 12, "Bob", dir), new StoveMatchCallback());
        var seen = new List<string>();
        string id = null;
        ann.Callback.EventCreateLobby = (e, c) => id = c.lobby.lobby;
        ann.Callback.EventUserJoin = (e, u) => seen.Add("join " + u.nickname);
        ann.Callback.EventRecvLobbyBinarydata = (e, d) => seen.Add("bin " + d.binarydata.Length);
        bob.Callback.EventRequestLobbyList = (e, l) => bob.JoinLobby(l.lobbyDataArray.Single().lobby, "");
        bob.Callback.EventUpdateLobbyUser = (e, u) => seen.Add($"user {u.nickname} {u.affiliation}");
        ann.Connect("Ann");
        bob.Connect("Bob");
        ann.CreateLobby("", "", 2);
        ann.RunCallback();
        ann.SetLobbyData(id, "Mode", "1v1");
        bob.AddRequestLobbyListFilter("Mode", "1v1", StovePCMatchmakingComparisonType.Equal);
        bob.RequestLobbyList(0, 20);
        bob.RunCallback();
        bob.RunCallback();
        bob.SendLobbyBinarydata(id, new byte[5], "");
        ann.RunCallback();
        Assert.Equal(new[] { "user Ann Admin", "user Bob Member", "join Bob", "bin 5" }, seen);
    }

}

// These sign in through the static facades, which are bound to one user a process.
[Collection("Engine")]
public class PlatformFacadeTests
{
    [Fact]
    public void SteamStorageAndStatsStayInTheUsersFolder()
    {
        var dir = PlatformTests.TempDir();
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", dir);
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Tester");
        try
        {
            SteamClient.Init(0, false);
            Assert.True(SteamRemoteStorage.FileWrite("saves/a.data", new byte[] { 4, 2 }));
            Assert.Equal(new[] { "saves/a.data" }, SteamRemoteStorage.Files);
            Assert.True(File.Exists(Path.Combine(dir, "steam", "users", SteamClient.SteamId.ToString(), "remote", "saves", "a.data")));
            Assert.Equal(new byte[] { 4, 2 }, SteamRemoteStorage.FileRead("saves/a.data"));
            Assert.True(SteamRemoteStorage.FileDelete("saves/a.data"));
            Assert.Empty(SteamRemoteStorage.Files);
            SteamUserStats.AddStat("wins", 2);
            SteamUserStats.AddStat("wins", 3);
            SteamUserStats.SetStat("best", 7);
            SteamUserStats.StoreStats();
            SteamClient.Shutdown();
            SteamClient.Init(0, false);
            Assert.Equal(5, SteamUserStats.GetStatInt("wins"));
            Assert.Equal(7, SteamUserStats.GetStatInt("best"));
        }
        finally
        {
            SteamClient.Shutdown();
            Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", null);
            Environment.SetEnvironmentVariable("STEAM_USER_NAME", null);
        }
    }

    [Fact]
    public void StoveOwnershipAnswersNotPurchased()
    {
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", PlatformTests.TempDir());
        StovePCOwnership[] owned = null;
        var cb = new StovePCCallback
        {
            OnInitializationComplete = () => StovePC.GetUser(),
            OnUser = u => StovePC.GetOwnership(),
            OnOwnership = o => owned = o
        };
        try
        {
            Assert.Equal(StovePCResult.Success, StovePC.Initialize(new StovePCConfig(), cb));
            for (int i = 0; i < 3; i++) StovePC.RunCallback();
            Assert.Empty(owned);
        }
        finally
        {
            StovePC.Uninitialize();
            Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", null);
        }
    }
}
