using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The network layer between two Steam users of this machine: the host is this process's signed-in
// user with the game's own platform objects; the other end is a second user driven by the test.
[Collection("Engine")]
public class NetworkTests : IDisposable
{
    const ulong HostId = 7001, GuestId = 7002;
    string Dir;

    // The platform object of the title scene (Steam, its matchmaking, GOG) and the NetworkHandler.
    void Host()
    {
        EngineLoop.Reset();
        Dir = PlatformTests.TempDir();
        Application.SetPersistentDataPath(Path.Combine(Dir, "save"));
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", Dir);
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Host");
        Environment.SetEnvironmentVariable("STEAM_USER_ID", HostId.ToString());
        SteamClient.Shutdown();
        // A process signs in once; earlier tests' handlers must not hear this one's events.
        foreach (var t in new[] { typeof(SteamMatchmaking), typeof(SteamFriends), typeof(SteamNetworking) })
            foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
        SDK.Instance = null;
        SDK.Matchmaking = null;
        NetworkHandler.PlayerIndex = 0;
        var go = new GameObject("Steam");
        go.AddComponent<GogGalaxyManager>();
        go.AddComponent<SteamMatchmakingHandler>();
        go.AddComponent<SteamworksHandler>();
        new GameObject("Network").AddComponent<NetworkHandler>();
        EngineLoop.Frame();
    }

    // The player as a person starts it, signed in as the host, with a multiplayer profile.
    readonly List<string> Errors = new List<string>();

    void Player(string scene = "TitleScene")
    {
        Host();
        EngineLoop.Reset();
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception || type == LogType.Error) lock (Errors) Errors.Add(msg + "\n" + trace); };
        SDK.Instance = null;
        SDK.Matchmaking = null;
        SteamClient.Shutdown();
        PlayerHost.Boot();
        var profile = CommonStore.Data;
        profile.IsInitProfile = true;
        profile.TeamName = "Host Team";
        profile.CoachName = "Coach Host";
        profile.TeamLogo = new CustomLogoData(new Texture2D(2, 2).EncodeToPNG());
        PlayerHost.Load(scene);
    }

    public void Dispose()
    {
        File.AppendAllLines("/tmp/nt/errors.txt", Errors);
        SteamClient.Shutdown();
        foreach (var k in new[] { "PLATFORM_SHARED_DIR", "STEAM_USER_NAME", "STEAM_USER_ID" })
            Environment.SetEnvironmentVariable(k, null);
    }

    static void Until(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            EngineLoop.Frame();
            Thread.Sleep(1);
        }
        Assert.True(done());
    }

    // A 1v1 store on the host: team 0 the host's, team 1 the guest's, one fixture.
    static void SingleMatchStore()
    {
        Store.Global = new Store(new RandomWrapper(1));
        var host = new TeamInfo { LastPlayer = HostId };
        var guest = new TeamInfo { LastPlayer = GuestId };
        Store.Global.Add(host);
        Store.Global.Add(guest);
        Store.Global.Add(new MultiplayData { Type = MultiplayType.SingleMatch });
        Store.Global.Add(new MatchSchedule { BlueTeam = host, RedTeam = guest, NeedWin = 2, PlayerCount = 4 });
    }

    // The guest's client end as SteamMatchmakingHandler.Connect makes it: a relay connection run by
    // its own worker thread.
    (LocalSteamUser, TFMConnectionManager, Thread) Guest()
    {
        var guest = new LocalSteamUser(GuestId, "Guest", Dir);
        var client = guest.Connect<TFMConnectionManager>(HostId, 0);
        var worker = new Thread(() => { try { client.Run(); } catch (ThreadInterruptedException) { } }) { IsBackground = true };
        worker.Start();
        Until(() => SDK.Matchmaking.ConnectedCount == 1);
        return (guest, client, worker);
    }

    // A client end that keeps what the server sent it instead of handling it.
    class Spy : TFMConnectionManager
    {
        public readonly ConcurrentQueue<TFMPacket> Got = new ConcurrentQueue<TFMPacket>();
        public override void OnMessage(IntPtr data, int size, long n, long t, int ch)
        {
            var bytes = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, size);
            Got.Enqueue((TFMPacket)new BinaryFormatter().Deserialize(new MemoryStream(bytes)));
        }
        public List<TFMPacket> Take() { var l = new List<TFMPacket>(); while (Got.TryDequeue(out var p)) l.Add(p); return l; }
    }

    // What the client got, once nothing more comes for a while.
    static List<TFMPacket> Received(Spy client)
    {
        for (int i = 0; i < 50; i++) { EngineLoop.Frame(); Thread.Sleep(2); }
        return client.Take();
    }

    [Fact]
    public void MatchFlowWaitsForItsConnectedPlayersAndTheSwapTimeStartsTheSet()
    {
        Host();
        SingleMatchStore();
        // The host (team 0) watches: today's fixture is the guest (team 1) against a bot (team 2).
        var bot = new TeamInfo();
        Store.Global.Add(bot);
        var guestTeam = Store.Global.Get<TeamInfo>(1);
        foreach (var team in new[] { guestTeam, bot })
            for (int i = 0; i < 2; i++)
            {
                var a = new Athlete(false, new AthleteStat { Exp = new List<ChampionExp>() }, new RandomWrapper(i));
                Store.Global.Add(a);
                team.Athletes.Add(a);
            }
        Store.Global.Get<MatchSchedule>(0).BlueTeam = bot;
        var net = NetworkHandler.Instance;
        net.OpenServer();
        var guest = new LocalSteamUser(GuestId, "Guest", Dir);
        var client = guest.Connect<Spy>(HostId, 0);
        var worker = new Thread(() => { try { client.Run(); } catch (ThreadInterruptedException) { } }) { IsBackground = true };
        worker.Start();
        Until(() => SDK.Matchmaking.ConnectedCount == 1);
        MatchFlowHandler.Instance.InitMatchFlow();
        var flow = MatchFlowHandler.Instance.GetStateByTeam(2);

        List<TFMPacket> Step(MatchFlowStep step, MatchPhase then)
        {
            client.SendPacket(new MatchFlowProcessPacket { Step = (step, 0) });
            Until(() => flow.Phase == then && client.Got.Count > 0);
            return Received(client);
        }
        Assert.IsType<MatchStartSelectPacket>(Step(MatchFlowStep.Ready, MatchPhase.Select).Single());
        var order = (MatchStartBanpickPacket)Step(MatchFlowStep.Banpick, MatchPhase.BanPick).Single();
        Assert.Equal(bot.Athletes.Select(a => a.ID), order.BlueOrder);
        Assert.Equal(guestTeam.Athletes.Select(a => a.ID), order.RedOrder);

        // Swaps count only in the swap time, and both sides of the fixture see them.
        client.SendPacket(new RequestAthleteSwapPacket { From = 1, To = 2 });
        var got = Step(MatchFlowStep.Swap, MatchPhase.Ready);
        client.SendPacket(new RequestAthleteSwapPacket { From = 3, To = 4 });
        Until(() => client.Got.Any(p => p is OnAthleteSwapPacket));
        got.AddRange(Received(client));
        var swap = (OnAthleteSwapPacket)got.Single(p => p is OnAthleteSwapPacket);
        Assert.Equal((1, 3, 4), (swap.Team, swap.From, swap.To));

        // Nobody pressed start: the time runs out, counted down every second, and the set starts.
        EngineLoop.Run(30 * 60);
        Until(() => client.Got.Any(p => p is MatchStartPacket));
        got.AddRange(Received(client));
        Assert.Equal(Enumerable.Range(0, 31).Reverse(), got.OfType<MatchTimePacket>().Select(p => p.Time));
        Assert.Equal(MatchPhase.InMatch, flow.Phase);

        // After the set the next one starts from the athlete select, sides changed.
        Assert.IsType<MatchGameEndPacket>(Step(MatchFlowStep.GameEnd, MatchPhase.EndMatch).Single());
        Assert.IsType<MatchStartSelectPacket>(Step(MatchFlowStep.Close, MatchPhase.Select).Single());
        order = (MatchStartBanpickPacket)Step(MatchFlowStep.Banpick, MatchPhase.BanPick).Single();
        Assert.Equal(guestTeam.Athletes.Select(a => a.ID), order.BlueOrder);
        net.CloseServer();
        worker.Interrupt();
    }

    [Fact]
    public void Job12HostALobby()
    {
        Player();
        PlayerHost.Execute("NewGameHostPanel.Open");
        PlayerHost.Execute("ConsoleInputField.set_text \"Friday cup\"");
        PlayerHost.Execute("NewGameHostPanel.SetSingleMatch true");
        PlayerHost.Execute("NewGameHostPanel.Create");
        PlayerHost.Execute("wait 5");
        Assert.Equal("SingleMatchLobbyScene", SceneManager.GetActiveScene().name);
        Assert.True(NetworkHandler.Instance.IsLobbyOwner);
        Assert.Contains("Host joined.", PlayerHost.Execute("show"));
        Assert.Empty(Errors);

        // Another player on this machine finds it listed with the host's rules and profile.
        var lobby = new LocalSteamUser(GuestId, "Guest", Dir).LobbyList.WithKeyValue("GameType", "SingleMatch").RequestAsync().Result.Single();
        Assert.Equal(("Friday cup", "2", "4", "Draft", "1"), (lobby.GetData("Title"), lobby.GetData("NeedWin"), lobby.GetData("PlayerCount"), lobby.GetData("AthleteType"), lobby.GetData("RunCount")));
        Assert.Equal(2, lobby.MaxMembers);
        Assert.Equal("Host Team", lobby.GetMemberData(lobby.Owner, "TeamName"));
    }

    // A lobby another player hosts, with the data NewGameHostPanel and SingleMatchLobby give it.
    Steamworks.Data.Lobby Hosted(LocalSteamUser host, string title, string athletes)
    {
        var lobby = host.CreateLobby(2).Value;
        lobby.SetPublic();
        foreach (var (k, v) in new[] { ("GameType", "SingleMatch"), ("Title", title), ("IsNewGame", "True"), ("RunCount", "1"), ("NeedWin", "3"),
            ("PlayerCount", "3"), ("ChampionUseType", "Total"), ("ChampionBalanceType", "Base"), ("AthleteType", athletes), ("Attack", "50"), ("Defence", "50"), ("AthleteLevel", "2") })
            lobby.SetData(k, v);
        return lobby;
    }

    [Fact]
    public void Job13FindAndJoinALobbyOrAnInvite()
    {
        Player();
        var other = new LocalSteamUser(GuestId, "Other", Dir);
        var draft = Hosted(other, "Draft night", "Draft");
        Hosted(new LocalSteamUser(7003, "Third", Dir), "Equal day", "Equal");
        PlayerHost.Load("RoomListScene");
        PlayerHost.Execute("wait 2");
        Assert.Equal(2, PlayerHost.Find<LobbyList>().RoomList.childCount);
        PlayerHost.Execute("LobbyList.QueryDraft");
        PlayerHost.Execute("wait 2");
        Assert.Contains("Draft night", PlayerHost.Execute("show"));
        Assert.DoesNotContain("Equal day", PlayerHost.Execute("show"));
        PlayerHost.Execute("LobbyRoom.Select");
        var shown = PlayerHost.Execute("show");
        Assert.Contains("Sets:\nBest of 5", shown);
        Assert.Contains("3vs3", shown);

        PlayerHost.Execute("LobbyList.Join");
        Until(() => SceneManager.GetActiveScene().name == "SingleMatchLobbyScene");
        Assert.Equal("SingleMatchLobbyScene", SceneManager.GetActiveScene().name);
        Assert.Equal(draft.Id.Value.ToString(), NetworkHandler.Instance.NowLobby.Id);
        var me = draft.Members.Single(m => m.Id.Value == HostId);
        Assert.Equal(("Host Team", "Coach Host"), (draft.GetMemberData(me, "TeamName"), draft.GetMemberData(me, "CoachName")));

        // Back in the list, an invite from a friend's lobby joins it too.
        PlayerHost.Execute("LobbyHandler.Leave");
        PlayerHost.Execute("wait 3");
        Assert.Equal("RoomListScene", SceneManager.GetActiveScene().name);
        Assert.Single(draft.Members);
        var friend = new LocalSteamUser(7004, "Friend", Dir);
        var invited = Hosted(friend, "Friends only", "Equal");
        invited.SetPrivate();
        friend.Invite(HostId, invited.Id);
        Until(() => SceneManager.GetActiveScene().name == "SingleMatchLobbyScene");
        PlayerHost.Execute("wait 3");
        Assert.Equal(2, invited.MemberCount);
        Assert.Empty(Errors);
    }

    [Fact]
    public void PacketsCrossTheSocketsToTheirSubscribedHandlers()
    {
        Host();
        SingleMatchStore();
        var net = NetworkHandler.Instance;
        net.OpenServer();
        var (_, client, worker) = Guest();

        // Server to client: the connection was matched to the guest's team by its Steam id.
        net.SetClientPlayerIndex(SDK.Matchmaking.GetConnectionByIndex(0).Id);
        Until(() => { client.ReceivePacket(); return NetworkHandler.PlayerIndex == 1; });
        NetworkHandler.PlayerIndex = 0;

        // Client to server: the packet reaches MatchFlowHandler stamped with the sender's index.
        MatchFlowHandler.Instance.InitMatchFlow();
        var flow = MatchFlowHandler.Instance.GetStateByTeam(0);
        net.SendToServer(new MatchFlowProcessPacket { Step = (MatchFlowStep.Ready, 0) });
        Assert.Equal(MatchPhase.Tutorial, flow.Phase);
        client.SendPacket(new MatchFlowProcessPacket { Step = (MatchFlowStep.Ready, 0) });
        Until(() => flow.Phase == MatchPhase.Select);
        Assert.Same(flow, MatchFlowHandler.Instance.GetStateByTeam(1));

        // Closing ends the server's worker thread; the guest sees the connection go.
        var serverWorker = (Thread)typeof(SteamMatchmakingHandler).GetField("ServerWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SDK.Matchmaking);
        net.CloseServer();
        Assert.Equal(NetworkConnectState.None, net.State);
        Assert.True(serverWorker.Join(2000));
        Until(() => client.Connection.SendMessage(new byte[1]) == Result.NoConnection);
        worker.Interrupt();
    }
}
