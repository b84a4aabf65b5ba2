/*
 * Runs the lobby screen for a multiplayer league. The host stores the league settings (playoff,
 * players per side, champion use and balance type, round) in lobby data through the Set methods,
 * and every client reads them back each frame to refresh its labels. Incoming packets are handled
 * by role. The host answers a joining member with the whole store and moves members between teams,
 * while members accept store syncs and start commands only from the lobby owner. Starting goes
 * from Run to RunServer to RunRoutine: the host builds or patches the global store, saves it,
 * waits for members to connect, then pushes the store and switches everyone to the game scene.
 */
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ZeroFormatter;

public class LeagueLobby : LobbyHandler
{
    public LobbyTeamContainer Teams;

    public Text PlayerCountLabel;

    public UIHover ChampionUseTotalButton;

    public UIHover ChampionUseCustomButton;

    public UIHover ChampionBalanceBaseButton;

    public UIHover ChampionBalanceCustomButton;

    public UIHover PlayoffOn;

    public UIHover PlayoffOff;

    public I18nLabel Round;

    public Text GuestPlayoff;

    public I18nLabel GuestRound;

    public Text GuestPlayerCount;

    public LeagueDetail Detail;

    public GameObject DetailButton;

    /// <summary>
    /// Set once by Run so that repeated start presses cannot open the server twice; nothing shown
    /// here clears it.
    /// </summary>
    bool StartRun;

    /// <summary>
    /// Caps the round setting by team count: up to 4 teams allows 6, 5 or 6 teams allows 4, and
    /// more allows 2. The round is later multiplied by (teams - 1), so 4 teams at 6 gives 18
    /// rounds.
    /// </summary>
    public int MaxRound(int teams)
    {
        if(teams <= 4)
        {
            return 6;
        }
        else if(teams <= 6)
        {
            return 4;
        }

        return 2;
    }

    /// <summary>
    /// Only the host seeds the settings. A new game gets fixed defaults, and a loaded game restores
    /// them from the store's TodayData and MultiplayData at index 0. Detail's configuration is then
    /// published to lobby data as JSON for members to read.
    /// </summary>
    public override void Start()
    {
        base.Start();

        // Puts a league info line into the chat before the scroll routine starts.
        GameObject obj = Instantiate(InfoChatPrefab);
        obj.transform.SetParent(Chat.transform, false);
        obj.GetComponent<I18nLabel>().text = "multiplayer.chat.league";
        obj.GetComponent<LobbyChat>().SetInfoColor();
        obj.GetComponent<LobbyChat>().InitSize();

        StartCoroutine(ScrollRoutine());

        if (NetworkHandler.Instance.IsLobbyOwner)
        {
            if (NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "True")
            {
                // SetPlayerCount resets champion use to Total, so SetChampionUse has to come after
                // it or the chosen type would be overwritten; the loaded branch below keeps the
                // same order.
                SetPlayoff("On");
                SetPlayerCount("4");
                SetChampionUse("Total");
                SetChampionBalance("Base");
                SetRound("2");
            }
            else
            {
                TodayData todayData = Store.Global.Get<TodayData>(0);
                MultiplayData multiData = Store.Global.Get<MultiplayData>(0);
                SetPlayoff(multiData.League.RunPlayoff ? "On" : "Off");
                SetPlayerCount(string.Format("{0}", todayData.PlayerCount));
                SetChampionUse(multiData.League.ChampionUseType);
                SetChampionBalance(multiData.League.ChampionBalanceType);
                SetRound(string.Format("{0}", multiData.League.Round));
            }

            // Detail is initialised before its data is serialised, so the lobby data reflects the
            // loaded state.
            Detail.InitLoadGame();

            NetworkHandler.Instance.NowLobby.SetData("MultiConfig", JsonConvert.SerializeObject(Detail.MultiData));
            NetworkHandler.Instance.NowLobby.SetData("PlusData", JsonConvert.SerializeObject(Detail.PlusData));
            NetworkHandler.Instance.NowLobby.SetData("BanpickMode", JsonConvert.SerializeObject(Detail.BanpickData));
        }
    }

    /// <summary>
    /// Team changes are ignored for new games and only applied when a saved game is being resumed.
    /// </summary>
    void SelectTeam(ulong id, int team)
    {
        if (NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "True")
        {
            return;
        }
        Teams.ChangeTeam(id, team);
    }

    /// <summary>
    /// The packet is read with BinaryFormatter restricted by GameTypeBinder. The host handles
    /// packets from any member. A non-host only handles packets whose sender owns the lobby, and
    /// drops everything else.
    /// </summary>
    protected override void HandleMessageFrom(ulong id, byte[] data)
    {
        if (NetworkHandler.Instance.IsLobbyOwner)
        {
            BinaryFormatter formatter = new BinaryFormatter { Binder = new GameTypeBinder() };
            using (var stream = new MemoryStream(data))
            {
                TFMPacket packet = (TFMPacket)formatter.Deserialize(stream);
                if (packet is LobbyEnterPacket)
                {
                    // A member entering gets the host's full store data, and the return skips the
                    // rest of the handling.
                    SendPacket(id, new StoreSyncPacket { Data = Store.Global.Data });
                    return;
                }
                else if (packet is SelectTeamPacket)
                {
                    SelectTeamPacket selectTeam = (SelectTeamPacket)packet;
                    SelectTeam(id, selectTeam.Team);
                }
            }
        }
        else if (NetworkHandler.Instance.NowLobby.IsOwnedBy(id))
        {
            BinaryFormatter formatter = new BinaryFormatter { Binder = new GameTypeBinder() };
            using (var stream = new MemoryStream(data))
            {
                TFMPacket packet = (TFMPacket)formatter.Deserialize(stream);
                if(packet is StoreSyncPacket)
                {
                    StoreSyncPacket storeSyncPacket = (StoreSyncPacket)packet;
                    // InitEntry runs right after Data is replaced, so it works on the data the
                    // host sent.
                    Store.Global.Data = storeSyncPacket.Data;
                    Store.Global.InitEntry();
                }
                else if(packet is StartGamePacket)
                {
                    AddStartGameChat();
                    // Ready is reset to "0" before connecting to the owner's server.
                    NetworkHandler.Instance.NowLobby.SetMemberData("IsReady", "0");
                    NetworkHandler.Instance.Connect(NetworkHandler.Instance.NowLobby.Owner.Id, false);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the buttons and labels every frame from the host role and lobby data, so the
    /// screen follows changes made by any client.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        NetworkHandler handler = NetworkHandler.Instance;
        ReadyButton.SetActive(!NetworkHandler.Instance.IsLobbyOwner);
        StartButton.SetActive(NetworkHandler.Instance.IsLobbyOwner);

        DetailButton.SetActive(!IsStartGame);

        if (ReadyButton.activeSelf)
        {
            // Ready shows as focused only when this member's IsReady data equals RunCount written
            // as text.
            ReadyButton.GetComponent<UIHover>().Focused = (handler.NowLobby.GetMemberData(SDK.Matchmaking.GetFriend(SDK.Matchmaking.Id), "IsReady") == string.Format("{0}", RunCount));
        }

        ReadyButton.GetComponent<Button>().interactable = (!IsStartGame && !Teams.Loading.activeSelf);
        // Start needs at least 4 teams, an even team count, every member ready and no game already
        // started. For example, 5 teams leaves it disabled and 6 enables it.
        StartButton.GetComponent<Button>().interactable = (Teams.TotalCount >= 4 && Teams.TotalCount % 2 == 0 && AllReady() && !IsStartGame);
        
        // int.Parse throws if Round is not numeric. The value is clamped so the label shows the
        // round actually used: 6 teams with Round 6 shows match 4 and round 4 * 5 = 20.
        int round = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Round"));
        round = Mathf.Min(round, MaxRound(Teams.TotalCount));
        Round.SetBuildParam(new Dictionary<string, string>() { { "match", string.Format("{0}", round) }, { "round", string.Format("{0}", round * (Teams.TotalCount - 1)) } });

        InitGuest();
    }


    public void SetPlayoffDesc()
    {
        if(NetworkHandler.Instance.NowLobby.GetData("Playoff") == "On")
        {
            SetDesc("multiplayer.league.desc.playoff.on");
        }
        else
        {
            SetDesc("multiplayer.league.desc.playoff.off");
        }
    }

    /// <summary>
    /// Fills the read-only guest labels from lobby data; Update calls this every frame.
    /// </summary>
    public override void InitGuest()
    {
        base.InitGuest();


        if (NetworkHandler.Instance.NowLobby.GetData("Playoff") == "On")
        {
            GuestPlayoff.text = "multiplayer.league.playoff.on";
        }
        else
        {
            GuestPlayoff.text = "multiplayer.league.playoff.off";
        }

        string playerCount = NetworkHandler.Instance.NowLobby.GetData("PlayerCount");
        GuestPlayerCount.text = playerCount + " vs " + playerCount;

        if (NetworkHandler.Instance.NowLobby.GetData("ChampionUseType") == "Total")
        {
            GuestChampionUse.text = "multiplayer.1v1.champion_use.total";
        }
        else
        {
            string userdataText = NetworkHandler.Instance.NowLobby.GetData("UsingChamp");
            UsingChampData userdata = null;
            // Empty UsingChamp data gives a default object, whose missing file name falls back to
            // "Custom" below.
            if (userdataText == "")
            {
                userdata = new UsingChampData();
            }
            else
            {
                userdata = JsonConvert.DeserializeObject<UsingChampData>(userdataText);
            }

            GuestChampionUse.text = "multiplayer.1v1.champion_use.custom_player";
            GuestChampionUse.SetBuildParam(new Dictionary<string, string>() { { "name", userdata?.FileName ?? "Custom" } });
        }

        if (NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType") == "Base")
        {
            GuestChampionBalance.text = "multiplayer.1v1.champion_balance.base";
        }
        else
        {
            string balanceText = NetworkHandler.Instance.NowLobby.GetData("BalanceChamp");
            BalanceChampData balancedata = null;
            if (balanceText == "")
            {
                balancedata = new BalanceChampData();
            }
            else
            {
                // Custom balance data is stored as Base64 rather than JSON.
                balancedata = BalanceChampData.FromBase64(balanceText);
            }

            GuestChampionBalance.text = "multiplayer.1v1.champion_balance.custom_player";
            GuestChampionBalance.SetBuildParam(new Dictionary<string, string>() { { "name", balancedata?.FileName ?? "Custom" } });
        }

        int round = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Round"));
        round = Mathf.Min(round, MaxRound(Teams.TotalCount));
        GuestRound.SetBuildParam(new Dictionary<string, string>() { { "match", string.Format("{0}", round) }, { "round", string.Format("{0}", round * (Teams.TotalCount - 1)) } });
    }

    /// <summary>
    /// Opens a local server, with the caller choosing whether it resumes a save.
    /// </summary>
    public void RunTestServer(bool isLoad)
    {
        RunServer(true, isLoad);
    }

    /// <summary>
    /// Repeats the start button's checks, because Run can be reached without them. A save is
    /// resumed only when IsNewGame is exactly "False".
    /// </summary>
    public void Run()
    {
        if (!AllReady())
        {
            return;
        }

        if(Teams.TotalCount < 4 || Teams.TotalCount % 2 != 0)
        {
            return;
        }

        if (StartRun)
        {
            return;
        }

        StartRun = true;

        bool isLoad = NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False";
        RunServer(false, isLoad);
    }

    /// <summary>
    /// Reapplies the lobby's stored settings to the host's buttons. Round has no buttons, so it is
    /// not set here.
    /// </summary>
    protected override void InitHost()
    {
        SetPlayoff(NetworkHandler.Instance.NowLobby.GetData("Playoff"));
        SetPlayerCount(NetworkHandler.Instance.NowLobby.GetData("PlayerCount"));
        SetChampionUse(NetworkHandler.Instance.NowLobby.GetData("ChampionUseType"));
        SetChampionBalance(NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType"));
    }

    /// <summary>
    /// Opens the server and closes the lobby to new joins before the store is built or patched.
    /// </summary>
    public void RunServer(bool isLocal, bool isLoad)
    {
        NetworkHandler handler = NetworkHandler.Instance;
        handler.OpenServer(isLocal);

        handler.NowLobby.SetJoinable(false);

        if (!isLoad)
        {
            // A new save file is named from the current UTC ticks with the mtfm extension.
            string name = string.Format("slot_{0}.{1}", System.DateTime.UtcNow.Ticks, "mtfm");
            Store.Global = new Store(Config, name, RandomWrapper.Create(), isLoad);
            Store.Global.Reset();

            int teamCount = Teams.TotalCount;
            int playerCount = int.Parse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount"));

            List<ulong?> playerIds = new List<ulong?>();
            foreach (IFriend friend in handler.NowLobby.Members)
            {
                playerIds.Add(friend.Id);
            }

            Store.Global.Add<PatchOrderData>(new PatchOrderData());
            Store.Global.Add<NameData>(new NameData());
            // One TodayData is added per team, in team order, each carrying that team's coach name
            // and hair from the lobby team UI.
            for (int i = 0; i < teamCount; i++)
            {
                Store.Global.Add<TodayData>(new TodayData(Detail.MultiData.StartGold, new UnityRandom(), TodayData.FirstSeason) { IsPlayTutorial = true, PlayerCount = playerCount, CoachName = Teams.Teams[i].GetComponent<LobbyTeamInfo>().CoachName, CoachHair = Teams.Teams[i].GetComponent<LobbyTeamInfo>().Hair });
            }

            Store.Global.Add<ChampionPatch>(new ChampionPatch());
            // The first team belongs to the host. Its look comes from CommonStore, and the local
            // player is assigned to it.
            Store.Global.Add<TeamInfo>(new TeamInfo
            {
                Symbol = -1,
                CustomLogo = CommonStore.Data.TeamLogo,
                Hair = CommonStore.Data.CoachHair,
                NameKey = CommonStore.Data.TeamName,
                UseKey = true,
                LastPlayer = SDK.Matchmaking.Id
            });
            // The other teams take their look from the lobby team UI and the member at the same
            // index in Members. Indices past the member list get null; for example, 6 teams with 4
            // members leaves teams 4 and 5 without a player.
            for (int i = 1; i < teamCount; i++)
            {
                Store.Global.Add<TeamInfo>(new TeamInfo
                {
                    Symbol = -1,
                    CustomLogo = Teams.Teams[i].GetComponent<LobbyTeamInfo>().Logo,
                    Hair = Teams.Teams[i].GetComponent<LobbyTeamInfo>().Hair,
                    NameKey = Teams.Teams[i].GetComponent<LobbyTeamInfo>().TeamNameValue,
                    UseKey = true,
                    LastPlayer = i < playerIds.Count ? playerIds[i] : null
                });
            }

            Store.Global.Add<MultiplayData>(new MultiplayData
            {
                Type = MultiplayType.League,
                League = new MultiLeagueConfig
                {
                    Round = Mathf.Min(int.Parse(NetworkHandler.Instance.NowLobby.GetData("Round")), MaxRound(teamCount)),
                    RunPlayoff = NetworkHandler.Instance.NowLobby.GetData("Playoff") == "On",
                    AddNewChampion = Detail.MultiData.AddNewChampion,
                    IsExpand = Detail.MultiData.IsExpand,
                    LeagueLevel = Detail.MultiData.LeagueLevel,
                    StartGold = Detail.MultiData.StartGold,
                    ChampionUseType = NetworkHandler.Instance.NowLobby.GetData("ChampionUseType"),
                    ChampionBalanceType = NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType")
                }
            });

            // Default champion use unless the lobby chose Custom, in which case the JSON from
            // lobby data replaces it.
            UsingChampData useData = new UsingChampData();
            useData.Init();
            if(NetworkHandler.Instance.NowLobby.GetData("ChampionUseType") == "Custom")
            {
                useData = JsonConvert.DeserializeObject<UsingChampData>(NetworkHandler.Instance.NowLobby.GetData("UsingChamp"));
            }
            Store.Global.Get<MultiplayData>(0).League.UseData = useData;
            Store.Global.Get<PatchOrderData>(0).SetInMulti(useData);

            // Each patch of custom balance data is applied to the ChampionPatch. Otherwise an
            // initialised empty balance is stored.
            if(NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType") == "Custom")
            {
                BalanceChampData balanceData = BalanceChampData.FromBase64(NetworkHandler.Instance.NowLobby.GetData("BalanceChamp"));
                foreach (PatchData patch in balanceData.Champions)
                {
                    Store.Global.Get<ChampionPatch>(0).ApplyPatch(patch);
                }
                Store.Global.Get<MultiplayData>(0).League.BalanceData = balanceData;
            }
            else
            {
                Store.Global.Get<MultiplayData>(0).League.BalanceData = new BalanceChampData();
                Store.Global.Get<MultiplayData>(0).League.BalanceData.Init();
            }

            // Ban-pick time and difficulty are fixed here; the other values come from Detail.
            Store.Global.Add<GamePlusData>(new GamePlusData
            {
                BanpickTime = 30,
                Term = Detail.PlusData.Term,
                Champion = Detail.PlusData.Champion,
                Difficulty = GameDifficulty.Normal,
                Intensity = Detail.PlusData.Intensity,
                PlayerCount = playerCount
            });

            Store.Global.Add<BanpickModeData>(Detail.BanpickData);

            // Every team gets its own EventData, UIData and KeepData.
            for (int i = 0; i < teamCount; i++)
            {
                Store.Global.Add<EventData>(new EventData());
                Store.Global.Add<UIData>(new UIData());
                Store.Global.Add<KeepData>(new KeepData());
            }

            Store.Global.Add<AIGrowthData>(new AIGrowthData());

            TodayData today = Store.Global.Get<TodayData>(0);
            GamePlusData plus = Store.Global.Get<GamePlusData>(0);
            Store.Global.Get<PatchOrderData>(0).InitPatchOrderMulti(plus.Champion);
            
            today.Patch = 1;

            List<AthleteConfig> startMember = Config.StartMember;
            // Every team receives one new athlete per configured starting member, each created
            // with its own random source.
            for (int i = 0; i < teamCount; ++i)
            {
                foreach (AthleteConfig config in startMember)
                {
                    Store.Global.Get<TeamInfo>(i).AddAthlete(config.CreateAthlete(Config.Hair, new UnityRandom()));
                }
            }
            // The league is created from the chosen level's config with all teams, then named and
            // given symbol 6.
            LeagueInfo info = (Config.GetCompetitionConfigByLevel(Detail.MultiData.LeagueLevel) as LeagueConfig).CreateWithTeams(Store.Global.GetAll<TeamInfo>());
            info.Name = "league.multi";
            info.Symbol = 6;
            TodayData.StartGame(new UnityRandom());
        }
        else
        {
            // Resuming a save: teams matched to a member take that member's id, hair and coach
            // name, and the others become bots numbered from 1.
            int botCount = 1;
            foreach (TeamInfo team in Store.Global.GetAll<TeamInfo>())
            {
                if (Teams.Matching.Matching.ContainsKey(team.ID))
                {
                    team.LastPlayer = Teams.Matching.Matching[team.ID];
                    // int.Parse throws if the member has no numeric CoachHair data.
                    team.Hair = int.Parse(handler.NowLobby.GetMemberData(SDK.Matchmaking.GetFriend(team.LastPlayer.Value), "CoachHair"));
                    TodayData today = Store.Global.Get<TodayData>(team.ID);
                    today.CoachHair = team.Hair;
                    today.CoachName = handler.NowLobby.GetMemberData(SDK.Matchmaking.GetFriend(team.LastPlayer.Value), "CoachName");
                }
                else
                {
                    team.LastPlayer = null;
                    Store.Global.Get<TodayData>(team.ID).CoachName = string.Format("Bot {0}", botCount);
                    botCount++;
                }
            }
        }
        // The store is saved before the game starts and before clients are sent anything.
        Store.Global.SaveFile();
        StartGame();

        StartCoroutine(RunRoutine());
    }

    /// <summary>
    /// Waits until every other member has a connection, then pauses two seconds. The player count
    /// is the number of connections plus the host.
    /// </summary>
    private IEnumerator RunRoutine()
    {
        NetworkHandler handler = NetworkHandler.Instance;
        while (SDK.Matchmaking.ConnectedCount < handler.NowLobby.MemberCount - 1)
        {
            yield return null;
        }

        yield return new WaitForSeconds(2);

        MultiLeagueHandler.PlayerCount = SDK.Matchmaking.ConnectedCount + 1;
        // The host's team is the one whose last player is the local id, and its ID becomes the
        // server and player index.
        TeamInfo myTeamInfo = Store.Global.QuerySingle<TeamInfo>(delegate (TeamInfo t) { return t.LastPlayer == SDK.Matchmaking.Id; });
        SDK.Matchmaking.SetServerIndex(myTeamInfo.ID);
        NetworkHandler.PlayerIndex = myTeamInfo.ID;

        // Each client gets its index, the player count and the store before the scene change, then
        // the host loads the scene itself.
        for (int i = 0; i < SDK.Matchmaking.ConnectedCount; i++)
        {
            handler.SetClientPlayerIndex(SDK.Matchmaking.GetConnectionByIndex(i).Id);
            handler.SendToClient<PlayerCountPacket>(SDK.Matchmaking.GetConnectionByIndex(i).Id, new PlayerCountPacket { PlayerCount = MultiLeagueHandler.PlayerCount });
            handler.SendToClient<StoreSyncPacket>(SDK.Matchmaking.GetConnectionByIndex(i).Id, new StoreSyncPacket { Data = Store.Global.Data });
            handler.SendToClient<ChangeScenePacket>(SDK.Matchmaking.GetConnectionByIndex(i).Id, new ChangeScenePacket { SceneName = "InGameScene" });
        }

        SceneManager.LoadScene("InGameScene");
    }

    /// <summary>
    /// Player counts other than 2, 3 or 4 leave the description unchanged.
    /// </summary>
    public void SetPlayerCountDesc()
    {
        string playerCount = NetworkHandler.Instance.NowLobby.GetData("PlayerCount");
        if(playerCount == "2")
        {
            SetDesc("multiplayer.1v1.desc.player_count.2v2");
        }
        else if(playerCount == "3")
        {
            SetDesc("multiplayer.1v1.desc.player_count.3v3");
        }
        else if(playerCount == "4")
        {
            SetDesc("multiplayer.1v1.desc.player_count.4v4");
        }
    }

    /// <summary>
    /// Cycles 4 to 3 to 2 and back to 4. Because it goes through SetPlayerCount, it also resets
    /// champion use to Total.
    /// </summary>
    public void LeftPlayerCount()
    {
        string playerCount = NetworkHandler.Instance.NowLobby.GetData("PlayerCount");
        if (playerCount == "2")
        {
            SetPlayerCount("4");
        }
        else if (playerCount == "3")
        {
            SetPlayerCount("2");
        }
        else if (playerCount == "4")
        {
            SetPlayerCount("3");
        }

        SetPlayerCountDesc();
    }

    /// <summary>
    /// Cycles 2 to 3 to 4 and back to 2, with the same reset of champion use.
    /// </summary>
    public void RightPlayerCount()
    {
        string playerCount = NetworkHandler.Instance.NowLobby.GetData("PlayerCount");
        if (playerCount == "2")
        {
            SetPlayerCount("3");
        }
        else if (playerCount == "3")
        {
            SetPlayerCount("4");
        }
        else if (playerCount == "4")
        {
            SetPlayerCount("2");
        }

        SetPlayerCountDesc();
    }

    /// <summary>
    /// Steps down by 2 after clamping, and wraps to the maximum when the result is 0 or less. With
    /// max 4 and Round 6: clamp to 4, step to 2, and from 2 it wraps back to 4.
    /// </summary>
    public void LeftRound()
    {
        int round = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Round"));
        int max = MaxRound(Teams.TotalCount);
        round = Mathf.Min(round, max);
        round -= 2;
        if(round <= 0)
        {
            round = max;
        }
        SetRound(string.Format("{0}", round));
    }

    /// <summary>
    /// Steps up by 2 after clamping, and wraps to 2 past the maximum. With max 4, 4 becomes 6 and
    /// then wraps to 2.
    /// </summary>
    public void RightRound()
    {
        int round = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Round"));
        int max = MaxRound(Teams.TotalCount);
        round = Mathf.Min(round, max);
        round += 2;
        if (round > max)
        {
            round = 2;
        }
        SetRound(string.Format("{0}", round));
    }

    /// <summary>
    /// A value other than "On" or "Off" focuses neither button.
    /// </summary>
    public void SetPlayoff(string type)
    {
        NetworkHandler.Instance.NowLobby.SetData("Playoff", type);
        PlayoffOn.Focused = (type == "On");
        PlayoffOff.Focused = (type == "Off");
    }

    public void SetPlayerCount(string count)
    {
        NetworkHandler.Instance.NowLobby.SetData("PlayerCount", count);
        PlayerCountLabel.text = count + " vs " + count;
        SetChampionUse("Total");
    }

    public void SetChampionUse(string useType)
    {
        NetworkHandler.Instance.NowLobby.SetData("ChampionUseType", useType);
        ChampionUseTotalButton.Focused = (useType == "Total");
        ChampionUseCustomButton.Focused = (useType == "Custom");
    }

    public void SetChampionBalance(string balanceType)
    {
        NetworkHandler.Instance.NowLobby.SetData("ChampionBalanceType", balanceType);
        ChampionBalanceBaseButton.Focused = (balanceType == "Base");
        ChampionBalanceCustomButton.Focused = (balanceType == "Custom");
    }

    /// <summary>
    /// Only lobby data changes; the round labels pick up the new value in Update.
    /// </summary>
    public void SetRound(string round)
    {
        NetworkHandler.Instance.NowLobby.SetData("Round", round);
    }
}
