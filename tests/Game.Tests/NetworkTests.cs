using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Steamworks;
using Steamworks.Data;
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
        Dir = PlayerTests.TempDir();
        Application.SetPersistentDataPath(Path.Combine(Dir, "save"));
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", Dir);
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Host");
        Environment.SetEnvironmentVariable("STEAM_USER_ID", HostId.ToString());
        SteamClient.Shutdown();
        Unhook();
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

    static string Run(params string[] lines) => string.Concat(lines.Select(PlayerHost.Execute));

    // Our player hosts from the title's window (job 12).
    void HostLobby(bool single, string title)
    {
        Player();
        Run("NewGameHostPanel.Open", $"NewGameHostPanel.Title.set_text \"{title}\"", $"NewGameHostPanel.SetSingleMatch {single}", "NewGameHostPanel.Create", "wait 5");
        Assert.Equal(single ? "SingleMatchLobbyScene" : "LeagueLobbyScene", SceneManager.GetActiveScene().name);
    }

    void NoErrors() => Assert.True(Errors.Count == 0, string.Join("\n", Errors.Distinct().Take(3)));

    public void Dispose()
    {
        SteamClient.Shutdown();
        foreach (var k in new[] { "PLATFORM_SHARED_DIR", "STEAM_USER_NAME", "STEAM_USER_ID" })
            Environment.SetEnvironmentVariable(k, null);
    }

    // A process signs in once; earlier tests' handlers must not hear this one's platform events.
    internal static void Unhook()
    {
        foreach (var t in new[] { typeof(SteamMatchmaking), typeof(SteamFriends), typeof(SteamNetworking) })
            foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
    }

    internal static void Until(Func<bool> done)
    {
        bool ok = false;
        var until = DateTime.Now.AddSeconds(60);
        for (int i = 0; DateTime.Now < until && !(ok = done()); i++)
        {
            EngineLoop.Frame();
            Thread.Sleep(1);
        }
        Assert.True(ok);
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

    // A client end's worker thread, as SteamMatchmakingHandler.Connect runs it.
    internal static Thread Start(TFMConnectionManager client)
    {
        var worker = new Thread(() => { try { client.Run(); } catch (ThreadInterruptedException) { } }) { IsBackground = true };
        worker.Start();
        return worker;
    }

    // The guest's client end as SteamMatchmakingHandler.Connect makes it: a relay connection run by
    // its own worker thread, accepted by the host's server.
    (T, Thread) Connect<T>(LocalSteamUser guest) where T : TFMConnectionManager, new()
    {
        var client = guest.Connect<T>(HostId, 0);
        var worker = Start(client);
        Until(() => SDK.Matchmaking.ConnectedCount == 1);
        return (client, worker);
    }

    // A client end that keeps what the server sent it instead of handling it.
    internal class Spy : TFMConnectionManager
    {
        public readonly ConcurrentQueue<TFMPacket> Got = new ConcurrentQueue<TFMPacket>();
        public Thread Worker;
        public override void OnMessage(IntPtr data, int size, long n, long t, int ch)
        {
            var bytes = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, size);
            Got.Enqueue((TFMPacket)new BinaryFormatter().Deserialize(new MemoryStream(bytes)));
        }
        public List<TFMPacket> Take() { var l = new List<TFMPacket>(); while (Got.TryDequeue(out var p)) l.Add(p); return l; }
        public List<T> All<T>() => Got.OfType<T>().ToList();
    }

    // What the client got, once nothing more comes for a while.
    static List<TFMPacket> Received(Spy client)
    {
        for (int i = 0; i < 50; i++) { EngineLoop.Frame(); Thread.Sleep(10); }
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
        Store.Global.Add(new TodayData(0, new RandomWrapper(1)) { PlayerCount = 2 });
        var match = Store.Global.Get<MatchSchedule>(0);
        (match.BlueTeam, match.RedTeam) = (guestTeam, bot);
        NetworkHandler.Instance.OpenServer();
        var (client, worker) = Connect<Spy>(new LocalSteamUser(GuestId, "Guest", Dir));
        MatchFlowHandler.Instance.InitMatchFlow();
        var flow = MatchFlowHandler.Instance.GetStateByTeam(2);

        List<TFMPacket> Step(TFMPacket packet, Func<bool> then)
        {
            client.SendPacket(packet);
            Until(() => then() && client.Got.Count > 0);
            return Received(client);
        }
        List<TFMPacket> Report(MatchFlowStep step, MatchPhase then) => Step(new MatchFlowProcessPacket { Step = (step, 0) }, () => flow.Phase == then);
        Assert.IsType<MatchStartSelectPacket>(Report(MatchFlowStep.Ready, MatchPhase.Select).Single());
        var order = (MatchStartBanpickPacket)Report(MatchFlowStep.Banpick, MatchPhase.BanPick).Single();
        Assert.Equal(guestTeam.Athletes.Select(a => a.ID), order.BlueOrder);
        Assert.Equal(bot.Athletes.Select(a => a.ID), order.RedOrder);

        // The draft takes a move only at its turn and from that turn's side (two a side: a blue ban first).
        var move = (OnBanPickPacket)Step(new BanPickRequestPacket { Step = 0, ChampionID = "Knight" }, () => flow.DraftTurn == 1).Single();
        Assert.Equal((1, "Knight"), (move.Team, move.ChampionID));
        client.SendPacket(new BanPickRequestPacket { Step = 0, ChampionID = "Archer" });
        client.SendPacket(new BanPickRequestPacket { Step = 1, ChampionID = "Archer" });

        // Swaps count only in the swap time, and both sides of the fixture see them.
        client.SendPacket(new RequestAthleteSwapPacket { From = 1, To = 2 });
        var got = Report(MatchFlowStep.Swap, MatchPhase.Ready);
        client.SendPacket(new RequestAthleteSwapPacket { From = 3, To = 4 });
        Until(() => client.Got.Any(p => p is OnAthleteSwapPacket));
        got.AddRange(Received(client));
        Assert.Equal(1, flow.DraftTurn);
        var swap = (OnAthleteSwapPacket)got.Single(p => !(p is MatchTimePacket));
        Assert.Equal((1, 3, 4), (swap.Team, swap.From, swap.To));

        // Nobody pressed start: the time runs out, counted down every second, and the set starts.
        EngineLoop.Run(30 * 60);
        Until(() => client.Got.Any(p => p is MatchStartPacket));
        got.AddRange(Received(client));
        Assert.Equal(Enumerable.Range(0, 31).Reverse(), got.OfType<MatchTimePacket>().Select(p => p.Time));
        Assert.Equal(MatchPhase.InMatch, flow.Phase);

        // After the set the next one starts from the athlete select, sides changed.
        Assert.IsType<MatchGameEndPacket>(Report(MatchFlowStep.GameEnd, MatchPhase.EndMatch).Single());
        Assert.IsType<MatchStartSelectPacket>(Report(MatchFlowStep.Close, MatchPhase.Select).Single());
        order = (MatchStartBanpickPacket)Report(MatchFlowStep.Banpick, MatchPhase.BanPick).Single();
        Assert.Equal(bot.Athletes.Select(a => a.ID), order.BlueOrder);
        NetworkHandler.Instance.CloseServer();
        worker.Interrupt();
    }

    [Fact]
    public void Job12HostALobby()
    {
        HostLobby(true, "Friday cup");
        Assert.True(NetworkHandler.Instance.IsLobbyOwner);
        Assert.Contains("Host joined.", PlayerHost.Execute("show"));
        NoErrors();

        // Another player on this machine finds it listed with the host's rules and profile.
        var lobby = new LocalSteamUser(GuestId, "Guest", Dir).LobbyList.WithKeyValue("GameType", "SingleMatch").RequestAsync().Result.Single();
        Assert.Equal(("Friday cup", "2", "4", "Draft", "1"), (lobby.GetData("Title"), lobby.GetData("NeedWin"), lobby.GetData("PlayerCount"), lobby.GetData("AthleteType"), lobby.GetData("RunCount")));
        Assert.Equal(2, lobby.MaxMembers);
        Assert.Equal("Host Team", lobby.GetMemberData(lobby.Owner, "TeamName"));
    }

    // A lobby another player hosts, with the data NewGameHostPanel, SingleMatchLobby and LobbyTeamContainer give it.
    Steamworks.Data.Lobby Hosted(LocalSteamUser host, string title, string athletes)
    {
        var lobby = host.CreateLobby(2).Value;
        lobby.SetPublic();
        foreach (var (k, v) in new[] { ("GameType", "SingleMatch"), ("Title", title), ("IsNewGame", "True"), ("RunCount", "1"), ("NeedWin", "3"),
            ("PlayerCount", "3"), ("ChampionUseType", "Total"), ("ChampionBalanceType", "Base"), ("AthleteType", athletes), ("Attack", "50"), ("Defence", "50"), ("AthleteLevel", "2"), ("BotID", "[]"), ("Matching", "{}") })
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
        Run("LobbyList.QueryDraft", "wait 2");
        var shown = PlayerHost.Execute("show");
        Assert.Contains("Draft night", shown);
        Assert.DoesNotContain("Equal day", shown);
        shown = Run("LobbyRoom.Select", "show");
        Assert.Contains("Sets:\nBest of 5", shown);
        Assert.Contains("3vs3", shown);

        PlayerHost.Execute("LobbyList.Join");
        Until(() => SceneManager.GetActiveScene().name == "SingleMatchLobbyScene");
        Assert.Equal(draft.Id.Value.ToString(), NetworkHandler.Instance.NowLobby.Id);
        var me = draft.Members.Single(m => m.Id.Value == HostId);
        Assert.Equal(("Host Team", "Coach Host"), (draft.GetMemberData(me, "TeamName"), draft.GetMemberData(me, "CoachName")));

        // Back in the list, an invite from a friend's lobby joins it too.
        Run("LobbyHandler.Leave", "wait 3");
        Assert.Equal("RoomListScene", SceneManager.GetActiveScene().name);
        Assert.Single(draft.Members);
        var friend = new LocalSteamUser(7004, "Friend", Dir);
        var invited = Hosted(friend, "Friends only", "Equal");
        invited.SetPrivate();
        friend.Invite(HostId, invited.Id);
        Until(() => SceneManager.GetActiveScene().name == "SingleMatchLobbyScene");
        PlayerHost.Execute("wait 3");
        Assert.Equal(2, invited.MemberCount);
        NoErrors();
    }

    // The other player joins as SteamMatchmakingHandler.OnLobbyEntered does.
    Steamworks.Data.Lobby Join(LocalSteamUser user, string team)
    {
        var lobby = user.LobbyList.RequestAsync().Result.Single();
        var join = lobby.Join();
        user.RunCallbacks();
        Assert.Equal(RoomEnter.Success, join.Result);
        foreach (var (k, v) in new[] { ("TeamName", team), ("TeamSymbol", Convert.ToBase64String(new Texture2D(2, 2).EncodeToPNG())), ("CoachHair", "1"), ("CoachName", "Coach " + team), ("IsReady", "no") })
            lobby.SetMemberData(k, v);
        return lobby;
    }

    [Fact]
    public void Job14TheLobbyRoom()
    {
        HostLobby(false, "Sunday league");
        var guest = new LocalSteamUser(GuestId, "Guest", Dir);
        var heard = new List<string>();
        guest.Chat = (l, f, m) => heard.Add(f.Name + ": " + m);
        var lobby = Join(guest, "Guests");
        lobby.SendChatString("hi all");
        Run("ConsoleInputField#ChatInput.set_text \"welcome\"", "LobbyChatInput.OnEndEdit", "LobbyTeamContainer.AddBot", "LobbyTeamContainer.AddBot", "wait 3");
        Assert.Contains("Guest : hi all\n", PlayerHost.Execute("show"));

        // The guest sees the host's line, the bots and the teams in the lobby's data.
        guest.RunCallbacks();
        Assert.Equal(new[] { "Guest: hi all", "Host: welcome" }, heard);
        Assert.Equal("[1,2]", lobby.GetData("BotID"));
        Assert.Equal(8, lobby.MaxMembers);
        var bot = lobby.GetData("Bot2Name");
        Assert.NotEqual("", bot);

        // The host's rows: the members, then the bots; the guest's ready mark lets the host start.
        var start = PlayerHost.Find<LeagueLobby>().StartButton.GetComponent<UnityEngine.UI.Button>();
        Assert.False(start.interactable);
        lobby.SetMemberData("IsReady", "1");
        PlayerHost.Execute("wait 3");
        var rows = PlayerHost.Find<LobbyTeamContainer>().Teams.Select(t => t.GetComponent<LobbyTeamInfo>()).ToList();
        Assert.Equal(new[] { "[Host] Host", "Guest", "TFM Bot1", "TFM Bot2" }, rows.Select(r => r.SteamIDValue));
        Assert.Equal(new[] { false, true, false, false }, rows.Select(r => r.Ready.activeSelf));
        Assert.Equal(bot, rows[3].TeamNameValue);
        Assert.True(start.interactable);

        // The host removes a bot and kicks the guest: a chat command the guest's game acts on.
        rows[2].KickMember();
        rows[1].KickMember();
        guest.RunCallbacks();
        Assert.Equal("[2]", lobby.GetData("BotID"));
        Assert.Equal($"Host: /kick {GuestId}", heard.Last());
        Assert.DoesNotContain("/kick", PlayerHost.Execute("show"));
        // The guest (in no team of a new league) leaves; the host's room goes on.
        lobby.Leave();
        Assert.Contains("Guest left.", Run("wait 3", "show"));
        NoErrors();
    }

    [Fact]
    public void OnlyTheOwnersKickCommandSendsAMemberOut()
    {
        Player();
        var owner = new LocalSteamUser(GuestId, "Owner", Dir);
        var lobby = Hosted(owner, "Kick test", "Draft");
        lobby.MaxMembers = 3;
        var other = new LocalSteamUser(7003, "Other", Dir);
        Join(other, "Others");
        PlayerHost.Load("RoomListScene");
        Run("LobbyRoom.Select", "LobbyList.Join");
        Until(() => SceneManager.GetActiveScene().name == "SingleMatchLobbyScene");
        var left = new List<string>();
        owner.MemberLeft = (l, f) => left.Add(f.Name);

        // A member who is not the owner cannot kick; "/kick" alone, or another id, kicks nobody.
        var mine = other.LobbyList.RequestAsync().Result.Single();
        mine.SendChatString($"/kick {HostId}");
        lobby.SendChatString("/kick");
        lobby.SendChatString($"/kick {GuestId + 100}");
        PlayerHost.Execute("wait 5");
        Assert.True(NetworkHandler.Instance.InLobby);
        Assert.Equal(3, lobby.MemberCount);

        lobby.SendChatString($"/kick {HostId}");
        PlayerHost.Execute("wait 5");
        owner.RunCallbacks();
        Assert.Equal(new[] { "Host" }, left);
        Assert.Null(NetworkHandler.Instance.NowLobby);
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
    }

    static byte[] Serialize(object o)
    {
        var ms = new MemoryStream();
        new BinaryFormatter().Serialize(ms, o);
        return ms.ToArray();
    }

    [Fact]
    public void ALargePacketCrossesTheLobbyInChunks()
    {
        // A saved league hosted by another player: its store goes to a guest who enters.
        Player();
        var owner = new LocalSteamUser(GuestId, "Owner", Dir);
        owner.P2PRequest = id => owner.AcceptP2P(id);
        var lobby = owner.CreateLobby(10).Value;
        lobby.SetPublic();
        foreach (var (k, v) in new[] { ("GameType", "League"), ("Title", "Saved"), ("IsNewGame", "False"), ("RunCount", "2"), ("Playoff", "On"), ("PlayerCount", "4"),
            ("ChampionUseType", "Total"), ("ChampionBalanceType", "Base"), ("Round", "2"), ("BotID", "[]"), ("Matching", $"{{\"Matching\":{{\"0\":{GuestId}}}}}") })
            lobby.SetData(k, v);
        var saved = new Store(new RandomWrapper(1));
        var rand = new System.Random(1);
        for (int i = 0; i < 4; i++)
        {
            var logo = new Texture2D(100, 100);
            logo.SetPixels(Enumerable.Range(0, 10000).Select(_ => new Color((float)rand.NextDouble(), (float)rand.NextDouble(), (float)rand.NextDouble())).ToArray());
            saved.Add(new TeamInfo { NameKey = "Saved " + i, UseKey = true, CustomLogo = new CustomLogoData(logo.EncodeToPNG()) });
        }

        PlayerHost.Load("RoomListScene");
        Run("LobbyRoom.Select", "LobbyList.Join");
        Until(() => SceneManager.GetActiveScene().name == "LeagueLobbyScene");

        // The guest's LeagueLobby tells the owner it entered: one chunk, marked done.
        P2Packet? got = null;
        Until(() => { owner.RunCallbacks(); return (got = owner.ReadP2P()) != null; });
        var enter = (LobbyBufferPacket)new BinaryFormatter().Deserialize(new MemoryStream(got.Value.Data));
        Assert.True(enter.IsDone);
        Assert.IsType<LobbyEnterPacket>(new BinaryFormatter().Deserialize(new MemoryStream(enter.Buffer)));

        // The owner answers with the store, cut in chunks of 50000 bytes; the guest puts it back together.
        var bytes = Serialize(new StoreSyncPacket { Data = saved.Data });
        Assert.True(bytes.Length > 100000);
        for (int i = 0; i < bytes.Length; i += 50000)
            owner.SendP2P(HostId, Serialize(new LobbyBufferPacket { Buffer = bytes.Skip(i).Take(50000).ToArray(), IsDone = i + 50000 >= bytes.Length }));
        Until(() => Store.Global.Count<TeamInfo>() == 4);
        PlayerHost.Execute("wait 3");
        Assert.Equal(saved.Get<TeamInfo>(3).CustomLogo.RawData, Store.Global.Get<TeamInfo>(3).CustomLogo.RawData);
        var rows = PlayerHost.Find<LobbyTeamContainer>().Teams.Select(t => t.GetComponent<LobbyTeamInfo>()).ToList();
        Assert.Equal(new[] { "Owner", "TFM Bot1", "TFM Bot2", "TFM Bot3" }, rows.Select(r => r.SteamIDValue.Replace("[Host] ", "")));
        NoErrors();

        // A packet is read only as the game's own types: one of another type is not built, and the store stays.
        owner.SendP2P(HostId, Serialize(new LobbyBufferPacket { Buffer = Serialize(new ForeignSync { Data = new StoreData() }), IsDone = true }));
        PlayerHost.Execute("wait 3");
        Assert.Equal(4, Store.Global.Count<TeamInfo>());
    }

    [Serializable]
    class ForeignSync : StoreSyncPacket { }

    // The other player's game answers the host's start: it connects to the host's server.
    (Spy, Thread) Connects(LocalSteamUser guest)
    {
        guest.P2PRequest = id => guest.AcceptP2P(id);
        P2Packet? start = null;
        Until(() => { guest.RunCallbacks(); return (start = guest.ReadP2P()) != null; });
        var chunk = (LobbyBufferPacket)new BinaryFormatter().Deserialize(new MemoryStream(start.Value.Data));
        Assert.IsType<StartGamePacket>(new BinaryFormatter().Deserialize(new MemoryStream(chunk.Buffer)));
        return Connect<Spy>(guest);
    }

    [Fact]
    public void Job18SingleMatch()
    {
        HostLobby(true, "1v1");
        Run("SingleMatchLobby.SetAthleteType Equal", "SingleMatchLobby.SetWinCondition 3", "SingleMatchLobby.SetPlayerCount 3", "SingleMatchLobby.SetAttack 70");
        var guest = new LocalSteamUser(GuestId, "Guest", Dir);
        var lobby = Join(guest, "Guests");
        PlayerHost.Execute("SingleMatchLobby.Run");
        Assert.Equal("SingleMatchLobbyScene", SceneManager.GetActiveScene().name);
        lobby.SetMemberData("IsReady", "1");
        Run("wait 3", "SingleMatchLobby.Run");

        var (client, worker) = Connects(guest);
        Until(() => SceneManager.GetActiveScene().name == "MatchScene");
        Assert.Equal("2", lobby.GetData("RunCount"));
        Until(() => client.Got.Any(p => p is ChangeScenePacket));
        var got = Received(client);
        Assert.Equal(1, ((SetIndexPacket)got[0]).Index);
        var store = new Store(((StoreSyncPacket)got[1]).Data, new RandomWrapper(1));
        Assert.Equal("MatchScene", ((ChangeScenePacket)got[2]).SceneName);
        var match = store.Get<MatchSchedule>(0);
        Assert.Equal((3, 3, GuestId), (match.NeedWin, match.PlayerCount, match.RedTeam.LastPlayer));
        Assert.All(match.RedTeam.Athletes, a => Assert.Equal(70, a.GetRawStat().Attack.Stat));
        NoErrors();

        // Both players in the match: once the guest is ready too, both go to the athlete select.
        client.SendPacket(new MatchFlowProcessPacket { Step = (MatchFlowStep.Ready, 0) });
        Until(() => client.Got.Any(p => p is MatchStartSelectPacket));
        Assert.Equal(MatchPhase.Select, MatchFlowHandler.Instance.GetStateByTeam(1).Phase);
        NetworkHandler.Instance.CloseServer();
        worker.Interrupt();
    }

    // A 1v1 of the host and the guest, started, the guest connected and both in the first scene.
    Spy SingleMatch(params string[] rules)
    {
        HostLobby(true, "1v1");
        Run(rules);
        var guest = new LocalSteamUser(GuestId, "Guest", Dir);
        Join(guest, "Guests").SetMemberData("IsReady", "1");
        Run("wait 3", "SingleMatchLobby.Run");
        var (client, worker) = Connects(guest);
        client.Worker = worker;
        Until(() => client.Got.Any(p => p is ChangeScenePacket));
        return client;
    }

    [Fact]
    public void Job18PlayersDraftTheAthletesInTurnThroughTheServer()
    {
        var client = SingleMatch("SingleMatchLobby.SetPlayerCount 2");
        Until(() => SceneManager.GetActiveScene().name == "SingleMatchDraftScene");
        // The pool: two athletes and a substitute a side. The host takes first: the guest's pick waits its turn.
        var pool = Store.Global.GetAll<Athlete>();
        Assert.Equal(6, pool.Count);
        var teams = new[] { Store.Global.Get<TeamInfo>(0), Store.Global.Get<TeamInfo>(1) };
        client.SendPacket(new AthleteSelectPacket { Selected = new List<int> { pool[1].ID } });
        Received(client);
        Assert.Empty(teams[1].Athletes);
        for (int i = 0; i < 6; i += 2)
        {
            Run($"SingleMatchDraft.Pick {pool[i].ID}");
            Until(() => teams[0].Athletes.Count == i / 2 + 1);
            Assert.Contains(I18n.Info.Table.Get(pool[i].Name), Run("show"));
            client.SendPacket(new AthleteSelectPacket { Selected = new List<int> { pool[i + 1].ID } });
            Until(() => teams[1].Athletes.Count == i / 2 + 1);
        }
        // The pool is empty: both play the match with the teams drafted, and the guest saw every pick.
        Until(() => SceneManager.GetActiveScene().name == "MatchScene");
        var got = Received(client);
        for (int t = 0; t < 2; t++)
        {
            Assert.Equal(new[] { pool[t], pool[t + 2], pool[t + 4] }, teams[t].Athletes);
            Assert.All(teams[t].Athletes, a => Assert.Equal(AthleteBelong.FirstTeam, a.Belong));
            Assert.Equal(teams[t].Athletes.Select(a => a.ID), got.OfType<SyncTeamAthletesPacket>().Last(p => p.ID == t).Athletes);
        }
        Assert.Equal("MatchScene", got.OfType<ChangeScenePacket>().Last().SceneName);
        NoErrors();
        NetworkHandler.Instance.CloseServer();
        client.Worker.Interrupt();
    }

    [Fact]
    public void BothPlayersOfASetPlayTheGameTheServerHandsOnAndItsKillsAreRecorded()
    {
        var client = SingleMatch("SingleMatchLobby.SetAthleteType Equal", "SingleMatchLobby.SetPlayerCount 2");
        Until(() => PlayerHost.Find<MatchHandler>());
        var handler = PlayerHost.Find<MatchHandler>();
        var match = Store.Global.Get<MatchSchedule>(0);
        var flow = MatchFlowHandler.Instance.GetStateByTeam(1);
        var turns = Banpick.BanpickUtil.GetTurns(Store.Global.Get<TodayData>(0).BanpickRule);
        var turn = typeof(BanPickView).GetField("Turn", BindingFlags.NonPublic | BindingFlags.Instance);
        void Report(MatchFlowStep step, int winner = 0, (int, int) kills = default) => client.SendPacket(new MatchFlowProcessPacket { Step = (step, winner), Kills = kills });
        Report(MatchFlowStep.Ready);
        var kills = (0, 0);
        while (!flow.IsOver)
        {
            Until(() => handler.Phase == MatchPhase.Select);
            // The host's set is the server's, also when the server starts a set's draft itself.
            if (flow.Set == 2) PacketHandler.Publish(new RunBanpickPacket());
            Assert.Equal(flow.Set, handler.NowSet);
            Run("press Y");
            Report(MatchFlowStep.Banpick);
            // The draft: the host chooses on its turns, the guest asks the server on its own.
            var view = PlayerHost.Find<BanPickView>();
            Until(() => handler.Phase == MatchPhase.BanPick);
            while (true)
            {
                Until(() => view.State != BanPickState.Wait && (int)turn.GetValue(view) == flow.DraftTurn);
                if (view.State == BanPickState.End) break;
                var (step, champion) = (flow.DraftTurn, view.Slots.First(s => s.CanSelect()).Info.Name);
                if ((turns[step].Item1 == TeamType.Blue) == (handler.BlueTeam.ID == 0))
                    Run($"BanPickView.Choose {champion}");
                else
                    client.SendPacket(new BanPickRequestPacket { Step = step, ChampionID = champion });
                Until(() => flow.DraftTurn > step);
            }
            Report(MatchFlowStep.Swap);
            Until(() => handler.Phase == MatchPhase.Ready);
            PlayerHost.Find<GameView>().PlaySpeed = 10;
            Run("press Y");
            Report(MatchFlowStep.Game);
            Until(() => handler.Phase == MatchPhase.EndMatch);

            // The guest's game: the lineup and picks both saw, the seed and strategies the set started with.
            var game = (Game)typeof(MatchHandler).GetField("Game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
            var start = client.All<MatchStartPacket>().Last();
            var guests = new Game(game.PlayerCount, game.Set, game.WinMatch, game.Config, game.BlueTeam, game.RedTeam, new RandomWrapper(start.Seed), false, null, start.BlueStrategy, start.RedStrategy);
            foreach (var c in game.Champions.Take(game.PlayerCount * 2))
                guests.AddChampion(c.Info.Name, c.Team, c.Athlete.Athlete, c.IsChange);
            while (!guests.IsEnd) guests.Step();
            Assert.Equal((game.BlueScore, game.RedScore, game.Frame, game.Winner), (guests.BlueScore, guests.RedScore, guests.Frame, guests.Winner));
            var set = game.BlueTeam == match.BlueTeam ? (game.BlueScore, game.RedScore) : (game.RedScore, game.BlueScore);
            kills = (kills.Item1 + set.Item1, kills.Item2 + set.Item2);
            Report(MatchFlowStep.GameEnd, (game.Winner == TeamType.Blue ? game.BlueTeam : game.RedTeam).ID, set);
            Until(() => flow.Phase == MatchPhase.EndMatch);
            if (!flow.IsOver) Report(MatchFlowStep.Close);
        }
        // The fixture ends: the server recorded its sets and the kills of its sets; the host is back in the lobby.
        Until(() => SceneManager.GetActiveScene().name == "SingleMatchLobbyScene");
        Assert.Equal(match.NeedWin, Math.Max(match.BlueScore, match.RedScore));
        Assert.Equal(kills, (match.BlueKill, match.RedKill));
        NoErrors();
        client.Worker.Interrupt();
    }

    [Fact]
    public void Job16StartAMultiplayerLeague()
    {
        HostLobby(false, "Sunday league");
        var guest = new LocalSteamUser(GuestId, "Guest", Dir);
        var lobby = Join(guest, "Guests");
        // Six rounds are set for two teams; four more make six teams, which play at most four.
        Run("LeagueLobby.RightRound", "LeagueLobby.RightRound", "LobbyTeamContainer.AddBot", "LobbyTeamContainer.AddBot", "LobbyTeamContainer.AddBot", "LobbyTeamContainer.AddBot");
        lobby.SetMemberData("IsReady", "1");
        Run("wait 3", "LeagueLobby.Run");

        var (client, worker) = Connects(guest);
        Until(() => SceneManager.GetActiveScene().name == "InGameScene");
        Until(() => client.Got.Any(p => p is ChangeScenePacket));
        // What the server sends to start the league comes first; the league's own days follow.
        var got = Received(client);
        Assert.Equal(new[] { typeof(SetIndexPacket), typeof(PlayerCountPacket), typeof(StoreSyncPacket), typeof(ChangeScenePacket) }, got.Take(4).Select(p => p.GetType()));
        Assert.Equal((1, 2, "InGameScene"), (((SetIndexPacket)got[0]).Index, ((PlayerCountPacket)got[1]).PlayerCount, ((ChangeScenePacket)got[3]).SceneName));

        // Host and guest hold the same world: six teams (two players, four bots), one league of four rounds.
        var store = new Store(((StoreSyncPacket)got[2]).Data, new RandomWrapper(1));
        Assert.Equal(new ulong?[] { HostId, GuestId, null, null, null, null }, store.GetAll<TeamInfo>().Select(t => t.LastPlayer));
        Assert.Equal(4, store.Get<MultiplayData>(0).League.Round);
        Assert.Equal(Store.Global.GetAll<TeamInfo>().Select(t => t.Name), store.GetAll<TeamInfo>().Select(t => t.Name));
        Assert.Equal(MultiplayType.League, store.Get<MultiplayData>(0).Type);
        Assert.Equal(NetworkConnectState.Server, NetworkHandler.Instance.State);
        Assert.Equal(0, NetworkHandler.PlayerIndex);
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*.mtfm"));
        NoErrors();
        NetworkHandler.Instance.CloseServer();
        worker.Interrupt();
    }

    [Fact]
    public void APacketCrossesTheSocketsToItsHandlerAndTheServerCloses()
    {
        Host();
        SingleMatchStore();
        var net = NetworkHandler.Instance;
        net.OpenServer();
        var (client, worker) = Connect<TFMConnectionManager>(new LocalSteamUser(GuestId, "Guest", Dir));

        // Server to client: the connection was matched to the guest's team by its Steam id.
        net.SetClientPlayerIndex(SDK.Matchmaking.GetConnectionByIndex(0).Id);
        Until(() => { client.ReceivePacket(); return NetworkHandler.PlayerIndex == 1; });
        NetworkHandler.PlayerIndex = 0;

        // Closing ends the server's worker thread; the guest sees the connection go.
        var serverWorker = (Thread)typeof(SteamMatchmakingHandler).GetField("ServerWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SDK.Matchmaking);
        net.CloseServer();
        Assert.Equal(NetworkConnectState.None, net.State);
        Assert.True(serverWorker.Join(2000));
        Until(() => client.Connection.SendMessage(new byte[1]) == Result.NoConnection);
        worker.Interrupt();
    }
}
