using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Steamworks;
using Stove.PCSDK.NET;
using Stove.PCSDK.NET.Matchmaking;
using UnityEngine;
using UnityEngine.SceneManagement;
using LocalPlatform;
using Xunit;

// The multiplayer jobs 11, 15, 17, 19, 20 and 21 through the player, and the rules under them. The host
// is this process's Steam user ("Tester"); another player is a second platform user driven by the test.
[Collection("Engine")]
public class MultiplayerTests : IDisposable
{
    const ulong HostId = 76561198000000042, GuestId = 76561198000000077;
    string Dir;

    public void Dispose()
    {
        foreach (var g in Guests) g.Worker?.Interrupt();
        if (NetworkHandler.Instance) NetworkHandler.Instance.CloseServer();
        SteamClient.Shutdown();
        foreach (var k in new[] { "PLATFORM_SHARED_DIR", "STEAM_USER_NAME", "STEAM_USER_ID", "FILE_DIALOG_PATH", "STOVE_USER_ID", "PLAYER_PLATFORM" })
            Environment.SetEnvironmentVariable(k, null);
        StovePC.TestOwnership = null;
        StovePC.Uninitialize();
        StoveMatchSDK.UnInitialize();
    }

    // A fresh player and save folder; profile: a multiplayer profile already made.
    List<string> Boot(bool profile = true, string save = null)
    {
        Dir = PlayerTests.TempDir();
        NetworkTests.Unhook();
        var errors = PlayerTests.Boot(Dir);
        if (save != null) Application.SetPersistentDataPath(save);
        typeof(CommonStore).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        NetworkHandler.PlayerIndex = 0;
        if (profile)
        {
            FileHandler.PersistentDataPath = Application.persistentDataPath;
            var p = CommonStore.Data;
            (p.IsInitProfile, p.TeamName, p.CoachName, p.CoachHair) = (true, "Host Team", "Coach Host", 1);
            p.TeamLogo = new CustomLogoData(new Texture2D(2, 2).EncodeToPNG());
        }
        return errors;
    }

    static string Run(params string[] lines) => string.Concat(lines.Select(PlayerHost.Execute));

    static void Until(Func<bool> done) => NetworkTests.Until(done);

    // The host's new league lobby (job 12's window), in LeagueLobbyScene.
    void HostLeague(string title = "Friday cup", string save = null)
    {
        Boot(save: save);
        PlayerHost.Load("TitleScene");
        Run("NewGameHostPanel.Open", $"NewGameHostPanel.Title.set_text \"{title}\"", "NewGameHostPanel.SetSingleMatch false", "NewGameHostPanel.Create", "wait 5");
        Assert.Equal("LeagueLobbyScene", SceneManager.GetActiveScene().name);
    }

    static ILobby Lobby => NetworkHandler.Instance.NowLobby;

    static T Json<T>(string key) => JsonConvert.DeserializeObject<T>(Lobby.GetData(key));

    [Fact]
    public void Job15LobbyRules()
    {
        HostLeague();
        // The detail window: patches often, the semi-pro level, hard fearless draft.
        Run("LeagueDetail.Open", "DetailTermOption.Select 3", "DetailGetOption.Right", "DetailFearlessOption.Select 2", "LeagueDetail.Close");
        // The champion pool without the first and the sixth champion.
        Run("LeagueLobby.SetChampionUse Custom", "UsingChampPopup.Open", "UsingChampPopup.ToggleUse 0", "UsingChampPopup.ToggleUse 5", "UsingChampPopup.Close");
        // Ogre's HP set to 800 (typed in tenths) while the Ranger tab shows, the balance saved to a file.
        var file = Path.Combine(Dir, "ogre.tfmbc");
        Environment.SetEnvironmentVariable("FILE_DIALOG_PATH", file);
        Assert.DoesNotContain("Exception", Run("LeagueLobby.SetChampionBalance Custom", "BalanceChampPopup.Open", "BalanceChampPopup.SelectChamp Ogre", "BalanceChampPopup.ChangeCategory 1",
            "InputField#HostStat/HpInput.set_text 80", "BalanceChampPopup.ChangeHp", "BalanceChampPopup.Save", "BalanceChampPopup.Close"));

        // Another player on this machine reads the rules from the lobby.
        var lobby = new LocalSteamUser(GuestId, "Guest", Dir).LobbyList.WithKeyValue("GameType", "League").RequestAsync().Result.Single();
        var multi = JsonConvert.DeserializeObject<MultiLeagueConfig>(lobby.GetData("MultiConfig"));
        var plus = JsonConvert.DeserializeObject<GamePlusData>(lobby.GetData("PlusData"));
        var mode = JsonConvert.DeserializeObject<BanpickModeData>(lobby.GetData("BanpickMode"));
        Assert.Equal((true, PatchTerm.Often, 2, FearlessMode.Hard), (multi.IsPatch, plus.Term, multi.LeagueLevel, mode.Mode));
        var pool = JsonConvert.DeserializeObject<UsingChampData>(lobby.GetData("UsingChamp")).Champions;
        Assert.Equal(PlayerHost.Config.Game.Champions.Count - 2, pool.Count);
        Assert.DoesNotContain(0, pool);
        Assert.DoesNotContain(5, pool);
        var balance = BalanceChampData.FromBase64(lobby.GetData("BalanceChamp"));
        Assert.Equal(("Custom", "Custom", "ogre"), (lobby.GetData("ChampionUseType"), lobby.GetData("ChampionBalanceType"), balance.FileName));
        Assert.Equal(800 - PlayerHost.Config.Game.GetChampionByName("Ogre").MaxHp, balance.GetData("Ogre").MaxHp);
        Assert.Equal(balance.GetData("Ogre").MaxHp, JsonConvert.DeserializeObject<BalanceChampData>(File.ReadAllText(file)).GetData("Ogre").MaxHp);
    }

    // A league of the host and three bots started (job 16), saved as a .mtfm slot.
    string SavedLeague()
    {
        HostLeague();
        Run("LobbyTeamContainer.AddBot", "LobbyTeamContainer.AddBot", "LobbyTeamContainer.AddBot", "LeagueLobby.Run");
        Until(() => SceneManager.GetActiveScene().name == "InGameScene");
        return Application.persistentDataPath;
    }

    [Fact]
    public void LeagueRowsPutTheirRulesInTheLobbyAndThePoolKeepsItsMinimum()
    {
        HostLeague();
        // A new league's defaults are in the lobby before the window opens.
        var multi = Json<MultiLeagueConfig>("MultiConfig");
        Assert.Equal((true, true, true, 1, 500), (multi.IsExpand, multi.IsPatch, multi.AddNewChampion, multi.LeagueLevel, multi.StartGold));
        // No patches keeps the term chosen before; no new champions; the gold is held to 100000; the
        // level wraps from the first to the last.
        Run("LeagueDetail.Open", "DetailTermOption.Select 3", "DetailTermOption.Select 0", "DetailChampionOption.Select 0",
            "DetailStartGoldOption.Text.set_text 250000", "DetailStartGoldOption.OnEndInput", "DetailGetOption.Left", "LeagueDetail.Close");
        multi = Json<MultiLeagueConfig>("MultiConfig");
        Assert.Equal((false, false, 100000, 4), (multi.IsPatch, multi.AddNewChampion, multi.StartGold, multi.LeagueLevel));
        Assert.Equal(PatchTerm.Often, Json<GamePlusData>("PlusData").Term);

        // The host cannot close the pool below the draft's minimum: it stays open, unpublished.
        Run("UsingChampPopup.Open");
        var pool = PlayerHost.Find<UsingChampPopup>();
        for (int i = 1; i < PlayerHost.Config.Game.Champions.Count; i++) pool.ToggleUse(i);
        Run("UsingChampPopup.Close");
        Assert.True(pool.gameObject.activeSelf);
        Assert.Equal(PlayerHost.Config.Game.Champions.Count, Json<UsingChampData>("UsingChamp").Champions.Count);
    }

    [Fact]
    public void BalanceFileLoadsBackWhatWasSaved()
    {
        HostLeague();
        var file = Path.Combine(Dir, "tuned.tfmbc");
        Environment.SetEnvironmentVariable("FILE_DIALOG_PATH", file);
        // Wizard's magic (its larger attack) typed in tenths and one frame more skill time, saved;
        // then reset, and the file loaded back is what the lobby gets.
        Run("BalanceChampPopup.Open", "BalanceChampPopup.SelectChamp Wizard", "InputField#HostStat/AttackInput.set_text 80",
            "BalanceChampPopup.ChangeAttack", "BalanceChampPopup.RightSkillCool", "BalanceChampPopup.Save", "BalanceChampPopup.InitChampion");
        Assert.Equal(0, PlayerHost.Find<BalanceChampPopup>().Data.GetData("Wizard").Magic);
        Run("BalanceChampPopup.Load", "BalanceChampPopup.Close");
        var sent = BalanceChampData.FromBase64(Lobby.GetData("BalanceChamp"));
        var wizard = sent.GetData("Wizard");
        Assert.Equal((800 - PlayerHost.Config.Game.GetChampionByName("Wizard").Magic, 0, 1, "tuned"), (wizard.Magic, wizard.Attack, wizard.SkillCool, sent.FileName));
    }

    [Fact]
    public void Job11MultiplayerProfile()
    {
        Boot(profile: false);
        PlayerHost.Load("TitleScene");
        var logo = new Texture2D(4, 4);
        logo.SetPixels(Enumerable.Repeat(new Color(1, 0, 0, 1), 16).ToArray());
        var png = Path.Combine(Dir, "logo.png");
        File.WriteAllBytes(png, logo.EncodeToPNG());
        Environment.SetEnvironmentVariable("FILE_DIALOG_PATH", png);
        Run("MultiplayerButtons.Open", "ProfilePanel.Open", "ProfilePanel.TeamName.set_text \"Red Foxes\"",
            "ProfilePanel.CoachName.set_text Ann", "ProfilePanel.SelectHair 3", "NewGameSymbolSelector.OnClick", "ProfilePanel.Select -1",
            "ProfilePanel.UpdateProfile");
        Assert.Contains("Red Foxes", Run("show"));

        // The next start reads the profile back from common.data (also written to the cloud).
        typeof(CommonStore).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var p = CommonStore.Data;
        Assert.Equal((true, "Red Foxes", "Ann", 3), (p.IsInitProfile, p.TeamName, p.CoachName, p.CoachHair));
        Assert.Equal(p.CustomLogos.Single().RawData, p.TeamLogo.RawData);
        Assert.Equal(new Color(1, 0, 0, 1), p.TeamLogo.Logo.texture.GetPixel(15, 15));
        Assert.Equal(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "common.data")), SDK.Instance.ReadFile("common.data"));
    }

    [Fact]
    public void Job17SavedLeagueHostedAgainOrDeleted()
    {
        var save = SavedLeague();
        var slot = Directory.GetFiles(save, "*.mtfm").Single();
        EngineLoop.Reset();
        Boot(save: save);
        PlayerHost.Load("TitleScene");
        Run("LoadGameHostPanel.Open", "LoadGameHostPanel.Title.set_text \"Back again\"", "LoadGameHostPanel.SetPublic false", "LoadGameHostPanel.Create", "LoadMultiGameUI.Open");
        Assert.Contains("Host Team", Run("show"));
        Run("LoadMultiGameSlot.Click", "wait 5");
        Assert.Equal("LeagueLobbyScene", SceneManager.GetActiveScene().name);
        Assert.Equal(("Back again", "False", "League"), (Lobby.GetData("Title"), Lobby.GetData("IsNewGame"), Lobby.GetData("GameType")));
        Assert.Equal(4, Lobby.MaxMembers);
        Assert.Equal((MultiplayType.League, 4), (Store.Global.Get<MultiplayData>(0).Type, Store.Global.Count<TeamInfo>()));

        // Over STOVE, unconnected, no lobby is made; connected again, the next click hosts the slot.
        StoveStart(Owned());
        Application.SetPersistentDataPath(FileHandler.PersistentDataPath = save);
        StoveMatchSDK.Disconnect();
        Run("LoadMultiGameUI.Open", "LoadMultiGameSlot.Click", "wait 5");
        StoveMatchSDK.Connect("Host");
        Run("LoadMultiGameSlot.Click", "wait 5");
        Assert.Equal("LeagueLobbyScene", SceneManager.GetActiveScene().name);
        Environment.SetEnvironmentVariable("PLAYER_PLATFORM", null);

        // Back at the title, the slot is deleted (after the question), with its backup and cloud copy.
        EngineLoop.Reset();
        Boot(save: save);
        PlayerHost.Load("TitleScene");
        Run("LoadMultiGameUI.Open", "LoadMultiGameUI.ToggleState", "LoadMultiGameSlot.Click");
        Assert.True(File.Exists(slot));
        Run("ModalWindow.Confirm");
        Assert.Empty(Directory.GetFiles(save, "*.mtfm*"));
        Assert.DoesNotContain(Path.GetFileName(slot), SteamRemoteStorage.Files);
    }

    // The STOVE build's title, this process signed in as StoveHost and owning what `owned` says.
    List<string> StoveStart(params StovePCOwnership[] owned)
    {
        Environment.SetEnvironmentVariable("PLAYER_PLATFORM", "Stove");
        Environment.SetEnvironmentVariable("STOVE_USER_ID", StoveHost.ToString());
        StovePC.Uninitialize();
        StoveMatchSDK.UnInitialize();
        foreach (var f in typeof(StoveMatchCallback).GetFields()) f.SetValue(StoveMatchSDK.Callback, null);
        var errors = Boot();
        StovePC.TestOwnership = owned;
        PlayerHost.Load("TitleScene");
        return errors;
    }

    // A purchase record; the build's game id is the config's (none here: empty).
    const ulong StoveHost = 5001, StoveGuest = 5002;
    static StovePCOwnership Owned(ulong member = StoveHost, int code = 1, int game = 3, string id = "") =>
        new StovePCOwnership { MemberNo = member, OwnershipCode = code, GameCode = game, GameId = id };

    [Fact]
    public void Job21StoveStartQuitsAtTheOwnershipCheck()
    {
        var errors = StoveStart();
        Assert.IsType<StoveHandler>(SDK.Instance);
        Assert.IsType<StoveMatchmakingHandler>(SDK.Matchmaking);
        Assert.Equal(StoveHost, SDK.Matchmaking.Id);
        Assert.True(Application.HasQuit);
        Assert.Empty(errors);
    }

    [Fact]
    public void StoveOwnershipCountsOnlyThisMembersPurchaseOfThisGame()
    {
        foreach (var other in new[] { Owned(member: StoveGuest), Owned(code: 0), Owned(game: 1), Owned(id: "other") })
        {
            StoveStart(other);
            Assert.True(Application.HasQuit);
        }
        StoveStart(Owned(member: StoveGuest), Owned());
        Assert.False(Application.HasQuit);

        // Behind it, StoveHandler sends a max stat only when it is higher than the last one sent.
        foreach (var v in new[] { 5, 3, 7, 6 }) SDK.Instance.MaxStatInt("maxGold", v);
        Assert.Equal(7, new LocalPlatformUser("stove", StoveHost, "Host", Dir).ReadJson<Dictionary<string, long>>("stats.json")["MAXGOLD"]);
    }

    // Behind a purchase (only a test can hand one in), a league hosted over STOVE: a guest joins and
    // sees its rules, and the lobby's packets work.
    [Fact]
    public void StoveLobbyAndPacketsWorkBehindTheOwnershipCheck()
    {
        var errors = StoveStart(Owned());
        Assert.False(Application.HasQuit);
        Run("NewGameHostPanel.Open", "NewGameHostPanel.Title.set_text Cup", "NewGameHostPanel.SetSingleMatch false", "NewGameHostPanel.Create", "wait 5");
        Assert.Equal("LeagueLobbyScene", SceneManager.GetActiveScene().name);
        Assert.True(NetworkHandler.Instance.IsLobbyOwner);

        var guest = new StoveMatchClient(new LocalPlatformUser("stove", StoveGuest, "Guest", Dir), new StoveMatchCallback());
        var got = new List<TFMPacket>();
        var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        StovePCMatchmakingMetadata[] rules = null;
        guest.Callback.EventRequestLobbyList = (e, l) => guest.JoinLobby(l.lobbyDataArray.Single(x => x.metaData.Any(m => m.value == "Cup")).lobby, "");
        guest.Callback.EventJoinLobby = (e, j) => rules = j.lobbyDataArray;
        guest.Callback.EventRecvLobbyBinarydata = (e, d) =>
        {
            var stove = (StovePacket)bf.Deserialize(new MemoryStream(d.binarydata, 4, BitConverter.ToInt32(d.binarydata, 0)));
            got.Add((TFMPacket)bf.Deserialize(new MemoryStream(stove.Data)));
        };
        guest.Connect("Guest");
        guest.AddRequestLobbyListFilter("Title", "Cup", StovePCMatchmakingComparisonType.Equal);
        guest.RequestLobbyList(0, 20);
        guest.RunCallback();
        guest.RunCallback();
        guest.SetLobbyUserdata(Lobby.Id, "TeamName", "Guest Team");
        Until(() => Lobby.MemberCount == 2 && Lobby.GetMemberData(SDK.Matchmaking.GetFriend(StoveGuest), "TeamName") == "Guest Team");
        var multi = JsonConvert.DeserializeObject<MultiLeagueConfig>(rules.Single(m => m.key == "MultiConfig").value);
        Assert.Equal((true, 1, 500), (multi.IsPatch, multi.LeagueLevel, multi.StartGold));
        Assert.Empty(errors);

        // The game starts: the host's broadcast reaches the guest, the guest's packet reaches the
        // host's subscribed handler.
        NetworkHandler.Instance.OpenServer();
        EngineLoop.Frame();
        NetworkHandler.Instance.BroadcastToClient(new PlayerCountPacket { PlayerCount = 3 });
        Until(() => { guest.RunCallback(); return got.Count == 1; });
        Assert.Equal(3, ((PlayerCountPacket)got[0]).PlayerCount);
        var data = new MemoryStream();
        bf.Serialize(data, new PlayerCountPacket { PlayerCount = 5 });
        var frame = new MemoryStream();
        bf.Serialize(frame, new StovePacket { Type = StovePacketType.Single, To = StoveHost, IsLast = true, Data = data.ToArray() });
        guest.SendLobbyBinarydata(Lobby.Id, BitConverter.GetBytes((int)frame.Length).Concat(frame.ToArray()).ToArray(), "");
        Until(() => MultiLeagueHandler.PlayerCount == 5);
    }

    // Other players of this machine: in the host's lobby, then the client ends of the league, which
    // keep what the server sends them (Got) and send what the test gives them.
    readonly List<NetworkTests.Spy> Guests = new List<NetworkTests.Spy>();

    // The host's league with these guests and bots up to four teams, started (job 16): everyone in
    // the league, the host in InGameScene.
    void League(params string[] guests)
    {
        HostLeague();
        var users = new List<LocalSteamUser>();
        foreach (var name in guests)
        {
            var user = new LocalSteamUser(GuestId + (ulong)users.Count, name, Dir);
            var lobby = user.LobbyList.RequestAsync().Result.Single();
            var join = lobby.Join();
            user.RunCallbacks();
            foreach (var (k, v) in new[] { ("TeamName", name + " Team"), ("TeamSymbol", Convert.ToBase64String(new Texture2D(2, 2).EncodeToPNG())), ("CoachHair", "2"), ("CoachName", "Coach " + name), ("IsReady", "1") })
                lobby.SetMemberData(k, v);
            users.Add(user);
        }
        for (int i = guests.Length + 1; i < 4; i++) Run("LobbyTeamContainer.AddBot");
        Run("wait 3", "LeagueLobby.Run");
        Until(() => NetworkHandler.Instance.State == NetworkConnectState.Server);
        foreach (var user in users)
        {
            var client = user.Connect<NetworkTests.Spy>(HostId, 0);
            client.Worker = NetworkTests.Start(client);
            Guests.Add(client);
        }
        Until(() => SceneManager.GetActiveScene().name == "InGameScene" && Guests.All(g => g.All<ChangeScenePacket>().Any()));
    }

    static TodayData Today => Store.Global.Get<TodayData>(0);

    [Fact]
    public void Job20WaitingRoom()
    {
        League("Ann", "Bob");
        var (ann, bob) = (Guests[0], Guests[1]);
        // The host is done with the day: it waits in the room, where Ann, done too, comes in.
        Run("InGameManager.NextDay");
        Until(() => SceneManager.GetActiveScene().name == "WaitRoomScene");
        ann.SendPacket(new EndLeagueScenePacket { State = MultiLeagueState.Manage });
        Until(() => PlayerHost.Find<WaitingCoachOther>());
        var other = PlayerHost.Find<WaitingCoachOther>();
        Assert.Equal(1, other.Index);
        Assert.Contains("Coach Ann", Run("show"));

        // Ann walks and talks: her coach goes there in the host's room, her line shows over it.
        ann.SendPacket(new WaitingMoveStatePacket { IsMove = true });
        ann.SendPacket(new WaitingMovePacket { X = 90, Y = -10 });
        ann.SendPacket(new ChatPacket { Text = "Hello room" });
        Until(() => Vector2.Distance(other.transform.localPosition, new Vector2(90, -10)) < 1 && other.GetComponent<Animator>().GetBool("Move"));
        Until(() => Run("show").Contains("Hello room"));

        // The host walks up to the computer and talks: Ann and Bob see both.
        var me = PlayerHost.Find<WaitingCoach>();
        var start = me.transform.position;
        var way = (Vector2)(PlayerHost.Find<WaitingComputer>().transform.position - start);
        // The coach walks a unit a frame.
        Run($"PlayerInput.SendAction Navigate {way.x / way.magnitude},{way.y / way.magnitude}", $"wait {(int)way.magnitude}", "PlayerInput.SendAction Navigate 0,0", "wait 2");
        Assert.True(Vector2.Distance(me.transform.position, start) > way.magnitude - 10);
        Assert.True(PlayerHost.Find<WaitingComputer>().IsOn);
        Run("press A");
        Assert.Same(PlayerHost.Find<WaitingComputer>().Computer, Samoyed.UI.FocusStack.Top);
        Run("press B", "ConsoleInputField.set_text \"See you\"", "WaitingChatInput.OnEndEdit");
        foreach (var g in Guests)
        {
            Until(() => g.All<ChatResponsePacket>().Any(c => c.Data.PlayerIndex == 0 && c.Data.Text == "See you"));
            Assert.Contains(g.All<WaitingMoveResponsePacket>(), m => m.ID == 0 && Vector2.Distance(new Vector2(m.X, m.Y), start) > way.magnitude - 10);
            Assert.Contains(g.All<ChatResponsePacket>(), c => c.Data.PlayerIndex == 1 && c.Data.Text == "Hello room");
            Assert.Contains(g.All<WaitingEnterPacket>(), e => e.ID == 1);
        }
        Assert.Contains("See you", Run("show"));

        // Bob is done: the day runs, everyone goes back to the hub and the room is emptied.
        bob.SendPacket(new EndLeagueScenePacket { State = MultiLeagueState.Manage });
        Until(() => SceneManager.GetActiveScene().name == "InGameScene");
        Assert.Empty(MultiLeagueHandler.Instance.Waitings);
        Until(() => ann.All<ClearWaitingPacket>().Any());
    }

    // The host's fixture of the day in MatchScene, set after set against a side the server drafts for.
    static MatchSchedule PlayMatch()
    {
        Until(() => SceneManager.GetActiveScene().name == "MatchScene" && PlayerHost.Find<MatchHandler>());
        var handler = PlayerHost.Find<MatchHandler>();
        var match = handler.GetSchedule();
        var turns = Banpick.BanpickUtil.GetTurns(Today.BanpickRule);
        bool Over() => handler.FinalResult.gameObject.activeInHierarchy;
        while (!Over())
        {
            Until(() => handler.Phase == MatchPhase.Select || Over());
            if (Over()) break;
            var mine = handler.BlueTeam.ID == 0 ? TeamType.Blue : TeamType.Red;
            Run("press Y");
            var view = PlayerHost.Find<BanPickView>();
            var turn = typeof(BanPickView).GetField("Turn", BindingFlags.NonPublic | BindingFlags.Instance);
            Until(() => handler.Phase == MatchPhase.BanPick);
            // The host's moves on its turns; the server makes the other side's, and the host's first
            // once the league's time per turn (30 s) has run out.
            while (true)
            {
                Until(() => handler.Phase == MatchPhase.Ready || view.State != BanPickState.Wait && turns[(int)turn.GetValue(view)].Item1 == mine);
                if (handler.Phase == MatchPhase.Ready) break;
                if (handler.NowSet == 1 && (int)turn.GetValue(view) < 2)
                {
                    var at = (int)turn.GetValue(view);
                    Run("wait 1900");
                    Until(() => (int)turn.GetValue(view) > at);
                    continue;
                }
                Run($"BanPickView.Choose {view.Slots.First(s => s.CanSelect()).Info.Name}");
            }
            Until(() => handler.Phase == MatchPhase.Ready);
            PlayerHost.Find<GameView>().PlaySpeed = 10;
            Run("press Y");
            Until(() => handler.Phase == MatchPhase.EndMatch || handler.Phase == MatchPhase.Select);
        }
        return match;
    }

    [Fact]
    public void Job19MultiplayerLeagueDays()
    {
        League("Ann");
        var ann = Guests[0];
        // A day ends when the host and Ann are done: it runs for both, the bots run their teams.
        var day = Today.Time.Day;
        Run("InGameManager.NextDay");
        ann.SendPacket(new EndLeagueScenePacket { State = MultiLeagueState.Manage });
        Until(() => Today.Time.Day == day + 1 && SceneManager.GetActiveScene().name == "InGameScene");
        Until(() => ann.All<SyncDayPacket>().Any(p => p.Time.Day == day + 1) && ann.All<ChangeScenePacket>().Count(c => c.SceneName == "InGameScene") == 2);
        Assert.Equal(new[] { false, false, true, true }, Store.Global.GetAll<TeamInfo>().Select(t => Store.Global.Get<TodayData>(t.ID).RemainActivity == 0));
        // Ann buys a training upgrade, and a season ends for her athlete: she is sent her facility and his count.
        var athlete = Store.Global.Get<TeamInfo>(1).Athletes.Last();
        ann.SendPacket(new TryUpgradePacket { ID = 2 });
        athlete.ProcessSeason();
        Until(() => ann.All<SyncFacilityPacket>().Any(p => p.ID == 1 && p.Facility.TrainingLimit == Store.Global.Get<TodayData>(1).Facility.TrainingLimit)
            && ann.All<SyncPlayingSeasonPacket>().Any(p => p.ID == athlete.ID && p.Season == athlete.PlayingSeason));

        // Ann leaves: from then on her team is a bot's, and the host's days go on alone.
        ann.Close();
        ann.Worker.Interrupt();
        Until(() => SDK.Matchmaking.ConnectedCount == 0);
        while ((Today.TodayType & 0b111) != 2)
        {
            day = Today.Time.Day;
            Run("InGameManager.NextDay");
            Until(() => Today.Time.Day == day + 1 && SceneManager.GetActiveScene().name == "InGameScene");
        }
        // Match day: the bots' fixture is played at once, the host plays Ann's team, drafted by the server.
        var today = Store.Global.Query<MatchSchedule>(m => m.Date.Day == Today.Time.Day);
        Run("InGameManager.NextDay");
        var match = PlayMatch();
        Assert.Contains(0, new[] { match.BlueTeam.ID, match.RedTeam.ID });
        Assert.All(today.Where(m => m != match), m => Assert.True(m.IsPlaying));
        Run("MatchRankBoard.Close");
        Until(() => SceneManager.GetActiveScene().name == "InGameScene" && Today.Time.Day == day + 2);
        Assert.True(match.IsPlaying);
        Assert.Equal(match.NeedWin, Math.Max(match.BlueScore, match.RedScore));
        Assert.Equal(1, match.Competition.GetMatchResult(match.Winner).Win);
    }
}
