/*
 * Runs a two-team single-match lobby: the owner edits match settings kept as lobby data, while a
 * guest publishes its team identity as member data and redraws the owner's settings read-only each
 * frame. Each setter writes one lobby key and refreshes its buttons, and UpdateState replays every
 * key to restore the owner's UI. Once all members are ready, Run takes the first non-owner
 * member's identity and RunServer builds the match into Store.Global. RunRoutine then opens the
 * server, waits for a connection, sends the store and scene name to the guest and loads the scene.
 * Guests react only to the owner's StartGamePacket, by connecting to the owner.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SingleMatchLobby : LobbyHandler
{
    public HairConfig HairConfig;

    public List<RecruitConfig> AthleteConfig;

    public GameObject InviteButton;

    public UIHover Bo3Button;
    public UIHover Bo5Button;

    public UIHover ChampionUseTotalButton;
    public UIHover ChampionUseCustomButton;

    public UIHover ChampionBalanceBaseButton;
    public UIHover ChampionBalanceCustomButton;

    public UIHover AthleteDraftButton;
    public UIHover AthleteEqualButton;

    public I18nLabel AthleteLevelLabel;

    public ConsoleInputField AttackField;
    public ConsoleInputField DefenceField;

    public GameObject AthleteDraftInfo;
    public GameObject AthleteEqualInfo;

    public I18nLabel GuestWinCondition;

    public I18nLabel GuestAthlete;
    public I18nLabel GuestAthleteLevelLabel;
    public Text GuestAthleteAttack;
    public Text GuestAthleteDefence;
    public GameObject GuestAthleteDraftInfo;
    public GameObject GuestAthleteEqualInfo;

    public LeagueDetail Detail;

    /// <summary>
    /// Run sets this before any other work, so a second Run call returns early instead of building
    /// the match twice.
    /// </summary>
    bool StartRun = false;

    public override void Start()
    {
        base.Start();
        if (NetworkHandler.Instance.IsLobbyOwner)
        {
            NetworkHandler.Instance.NowLobby.SetJoinable(true);
            // The first run writes fixed defaults: NeedWin "2" (best of three), PlayerCount "4",
            // all champions, base balance, draft athletes, attack and defence 50 and the lowest
            // athlete level. Later runs keep the values already stored in the lobby and only pass
            // them through the setters again so button focus matches.
            if(RunCount == 1)
            {
                SetWinCondition("2");
                SetPlayerCount("4");
                SetChampionUse("Total");
                SetChampionBalance("Base");
                SetAthleteType("Draft");
                SetAttack("50");
                SetDefence("50");
                SetAthleteLevel("1");
            }
            else
            {
                UpdateState();
            }
        }
        else
        {
            // A guest publishes its identity as member data. Run later reads TeamSymbol and
            // TeamName back for the opposing team, decoding the logo's raw bytes from the Base64
            // string written here.
            NetworkHandler.Instance.NowLobby.SetMemberData("TeamName", CommonStore.Data.TeamName);
            NetworkHandler.Instance.NowLobby.SetMemberData("TeamSymbol", System.Convert.ToBase64String(CommonStore.Data.TeamLogo.RawData));
            NetworkHandler.Instance.NowLobby.SetMemberData("CoachHair", CommonStore.Data.CoachHair.ToString());
            NetworkHandler.Instance.NowLobby.SetMemberData("CoachName", CommonStore.Data.CoachName.ToString());
        }
    }

    public void SetAthleteLevel(string level)
    {
        NetworkHandler.Instance.NowLobby.SetData("AthleteLevel", level);
        // The value is written to the lobby even if it is unknown; in that case no case matches
        // and the label keeps its previous text.
        switch (level)
        {
            case "1":
                AthleteLevelLabel.text = "league.amateur";
                break;
            case "2":
                AthleteLevelLabel.text = "league.semi_pro";
                break;
            case "3":
                AthleteLevelLabel.text = "league.pro2";
                break;
            case "4":
                AthleteLevelLabel.text = "league.pro";
                break;
            case "5":
                AthleteLevelLabel.text = "league.worlds";
                break;
        }
    }

    public void SetPlayerCountDesc()
    {
        // Only "2", "3" and "4" have a description; any other count sets none.
        var playerCount = NetworkHandler.Instance.NowLobby.GetData("PlayerCount");
        if (playerCount == "2")
        {
            SetDesc("multiplayer.1v1.desc.player_count.2v2");
        }
        else if (playerCount == "3")
        {
            SetDesc("multiplayer.1v1.desc.player_count.3v3");
        }
        else if (playerCount == "4")
        {
            SetDesc("multiplayer.1v1.desc.player_count.4v4");
        }
    }

    protected override void Update()
    {
        base.Update();
        var nh = NetworkHandler.Instance;
        // The invite button shows only while inviting is supported, a lobby exists and it still
        // has a free slot.
        InviteButton.SetActive(SDK.Matchmaking.SupportInviteFriend && nh.NowLobby != null && nh.NowLobby.MemberCount != nh.NowLobby.MaxMembers);
        ReadyButton.SetActive(!nh.IsLobbyOwner);
        StartButton.SetActive(nh.IsLobbyOwner);
        if (ReadyButton.activeSelf)
        {
            // A guest counts as ready only when its IsReady member value equals the current
            // RunCount. For example, on RunCount 2 a leftover "1" from the previous match, or the
            // "0" written when a game starts, shows as not ready.
            var isReady = nh.NowLobby.GetMemberData(SDK.Matchmaking.GetFriend(SDK.Matchmaking.Id), "IsReady");
            ReadyButton.GetComponent<UIHover>().Focused = isReady == string.Format("{0}", RunCount);
        }
        ReadyButton.GetComponent<Button>().interactable = !IsStartGame;
        // Starting needs at least one other member, AllReady true and no game already starting.
        StartButton.GetComponent<Button>().interactable = nh.NowLobby.MemberCount > 1 && AllReady() && !IsStartGame;
        // InitGuest runs every frame for the owner and guests alike, so the read-only panel
        // follows any lobby data change made by the owner.
        InitGuest();
    }

    protected override void HandleMessageFrom(ulong id, byte[] data)
    {
        // Packets from anyone but the current lobby owner are logged and dropped.
        if (!NetworkHandler.Instance.NowLobby.IsOwnedBy(id))
        {
            Debug.Log(string.Format("owner not matched. owner = {0}, packet from: {1}", NetworkHandler.Instance.NowLobby.Owner.Id, id));
            return;
        }
        var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new GameTypeBinder() };
        using (var stream = new MemoryStream(data))
        {
            var packet = (TFMPacket)bf.Deserialize(stream);
            // Only StartGamePacket is acted on; other packet types are ignored. The guest resets
            // IsReady to "0", so it shows as not ready for the next run, and then connects to the
            // owner.
            if (packet is StartGamePacket)
            {
                AddStartGameChat();
                NetworkHandler.Instance.NowLobby.SetMemberData("IsReady", "0");
                NetworkHandler.Instance.Connect(NetworkHandler.Instance.NowLobby.Owner.Id, false);
            }
        }
    }

    protected override void InitHost()
    {
        // The owner's panel is rebuilt from the values already stored in the lobby.
        UpdateState();
    }

    public override void InitGuest()
    {
        base.InitGuest();
        // NeedWin is the number of wins required, shown as best of 2n-1: "2" gives bo3 and "3"
        // gives bo5. int.Parse throws if the key is empty or not a number.
        var needWin = int.Parse(NetworkHandler.Instance.NowLobby.GetData("NeedWin"));
        GuestWinCondition.text = string.Format("multiplayer.1v1.win.bo{0}", needWin * 2 - 1);
        var playerCount = NetworkHandler.Instance.NowLobby.GetData("PlayerCount");
        if (NetworkHandler.Instance.NowLobby.GetData("ChampionUseType") == "Total")
        {
            GuestChampionUse.text = "multiplayer.1v1.champion_use.total";
        }
        else
        {
            var usingChampStr = NetworkHandler.Instance.NowLobby.GetData("UsingChamp");
            // An empty UsingChamp value yields a fresh object whose FileName is null, so the ??
            // falls back to "Custom"; the ?. also covers JSON that deserializes to null.
            var usingChamp = usingChampStr == "" ? new UsingChampData() : JsonConvert.DeserializeObject<UsingChampData>(usingChampStr);
            GuestChampionUse.text = "multiplayer.1v1.champion_use.custom_player";
            GuestChampionUse.SetBuildParam(new Dictionary<string, string> { { "name", usingChamp?.FileName ?? "Custom" } });
        }
        if (NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType") == "Base")
        {
            GuestChampionBalance.text = "multiplayer.1v1.champion_balance.base";
        }
        else
        {
            var balanceChampStr = NetworkHandler.Instance.NowLobby.GetData("BalanceChamp");
            // Same fallback as for champion use, but the balance data is stored as Base64 instead
            // of JSON.
            var balanceChamp = balanceChampStr == "" ? new BalanceChampData() : BalanceChampData.FromBase64(balanceChampStr);
            GuestChampionBalance.text = "multiplayer.1v1.champion_balance.custom_player";
            GuestChampionBalance.SetBuildParam(new Dictionary<string, string> { { "name", balanceChamp?.FileName ?? "Custom" } });
        }
        var athleteType = NetworkHandler.Instance.NowLobby.GetData("AthleteType");
        if (athleteType == "Draft")
        {
            GuestAthlete.text = "multiplayer.1v1.athlete.draft";
        }
        else
        {
            GuestAthlete.text = "multiplayer.1v1.athlete.equal";
        }
        // The Draft and Equal panels are toggled separately, so a value other than these two hides
        // both, while the label above treats anything that is not Draft as equal.
        GuestAthleteDraftInfo.SetActive(athleteType == "Draft");
        GuestAthleteEqualInfo.SetActive(athleteType == "Equal");
        GuestAthleteAttack.text = NetworkHandler.Instance.NowLobby.GetData("Attack");
        GuestAthleteDefence.text = NetworkHandler.Instance.NowLobby.GetData("Defence");
        // Same level-to-label mapping as SetAthleteLevel, applied to the guest label.
        switch (NetworkHandler.Instance.NowLobby.GetData("AthleteLevel"))
        {
            case "1":
                GuestAthleteLevelLabel.text = "league.amateur";
                break;
            case "2":
                GuestAthleteLevelLabel.text = "league.semi_pro";
                break;
            case "3":
                GuestAthleteLevelLabel.text = "league.pro2";
                break;
            case "4":
                GuestAthleteLevelLabel.text = "league.pro";
                break;
            case "5":
                GuestAthleteLevelLabel.text = "league.worlds";
                break;
        }
    }

    public void LeftAthleteLevel()
    {
        string level = NetworkHandler.Instance.NowLobby.GetData("AthleteLevel");
        // Steps the level down and wraps from 1 to 5; for example, "3" becomes "2". A stored value
        // outside "1" to "5" leaves the level unchanged.
        if(level == "1")
        {
            SetAthleteLevel("5");
        }
        else if(level == "2")
        {
            SetAthleteLevel("1");
        }
        else if (level == "3")
        {
            SetAthleteLevel("2");
        }
        else if (level == "4")
        {
            SetAthleteLevel("3");
        }
        else if (level == "5")
        {
            SetAthleteLevel("4");
        }
    }

    public void RightAthleteLevel()
    {
        string level = NetworkHandler.Instance.NowLobby.GetData("AthleteLevel");
        // Steps the level up and wraps from 5 to 1; for example, "4" becomes "5" and "5" becomes
        // "1".
        if (level == "1")
        {
            SetAthleteLevel("2");
        }
        else if (level == "2")
        {
            SetAthleteLevel("3");
        }
        else if (level == "3")
        {
            SetAthleteLevel("4");
        }
        else if (level == "4")
        {
            SetAthleteLevel("5");
        }
        else if (level == "5")
        {
            SetAthleteLevel("1");
        }
    }

    public void SetWinConditionDesc()
    {
        // Any NeedWin other than "2" is described as best of five.
        if (NetworkHandler.Instance.NowLobby.GetData("NeedWin") == "2")
        {
            SetDesc("multiplayer.1v1.desc.win.bo3");
        }
        else
        {
            SetDesc("multiplayer.1v1.desc.win.bo5");
        }
    }

    public void UpdateState()
    {
        // Each setting is read back from the lobby and passed through its setter. The setter
        // rewrites the same value (attack and defence are clamped again) and resets button focus
        // and info panels.
        SetWinCondition(NetworkHandler.Instance.NowLobby.GetData("NeedWin"));
        SetPlayerCount(NetworkHandler.Instance.NowLobby.GetData("PlayerCount"));
        SetChampionUse(NetworkHandler.Instance.NowLobby.GetData("ChampionUseType"));
        SetChampionBalance(NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType"));
        SetAthleteType(NetworkHandler.Instance.NowLobby.GetData("AthleteType"));
        SetAttack(NetworkHandler.Instance.NowLobby.GetData("Attack"));
        SetDefence(NetworkHandler.Instance.NowLobby.GetData("Defence"));
        SetAthleteLevel(NetworkHandler.Instance.NowLobby.GetData("AthleteLevel"));
    }

    public void SetWinCondition(string type)
    {
        NetworkHandler.Instance.NowLobby.SetData("NeedWin", type);
        // Bo3 is focused for NeedWin "2" and Bo5 for "3"; any other value focuses neither.
        Bo3Button.Focused = type == "2";
        Bo5Button.Focused = type == "3";
    }

    public void SetPlayerCount(string count)
    {
        // No UI is tied to the player count here; SetPlayerCountDesc, InitGuest and RunServer read
        // the value back.
        NetworkHandler.Instance.NowLobby.SetData("PlayerCount", count);
    }

    public void SetChampionUse(string useType)
    {
        NetworkHandler.Instance.NowLobby.SetData("ChampionUseType", useType);
        ChampionUseTotalButton.Focused = useType == "Total";
        ChampionUseCustomButton.Focused = useType == "Custom";
    }

    public void SetChampionBalance(string balanceType)
    {
        NetworkHandler.Instance.NowLobby.SetData("ChampionBalanceType", balanceType);
        ChampionBalanceBaseButton.Focused = balanceType == "Base";
        ChampionBalanceCustomButton.Focused = balanceType == "Custom";
    }

    public void SetAthleteType(string athleteType)
    {
        NetworkHandler.Instance.NowLobby.SetData("AthleteType", athleteType);
        AthleteDraftButton.Focused = athleteType == "Draft";
        AthleteEqualButton.Focused = athleteType == "Equal";
        AthleteDraftInfo.SetActive(athleteType == "Draft");
        AthleteEqualInfo.SetActive(athleteType == "Equal");
    }

    public void SetAthleteTypeDesc()
    {
        // Anything other than Draft gets the equal-athlete description.
        if(NetworkHandler.Instance.NowLobby.GetData("AthleteType") == "Draft")
        {
            SetDesc("multiplayer.1v1.desc.athlete.draft");
        }
        else
        {
            SetDesc("multiplayer.1v1.desc.athlete.equal");
        }
    }

    public void SetAttack()
    {
        // The parameterless overloads take the current text of their input field and apply the
        // same parsing and clamping.
        SetAttack(AttackField.text);
    }

    public void SetDefence()
    {
        SetDefence(DefenceField.text);
    }

    /// <summary>
    /// Clamps to 1..100 and writes both the lobby key and the field: "250" becomes "100", "0"
    /// becomes "1", and "abc" falls back to the stored Attack. If the stored value is not a number
    /// either, int.Parse throws.
    /// </summary>
    public void SetAttack(string attack)
    {
        int value;
        // Unparsable input keeps the current value.
        if (!int.TryParse(attack, out value)) value = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Attack"));
        string clamped = string.Format("{0}", Mathf.Clamp(value, 1, 100));
        NetworkHandler.Instance.NowLobby.SetData("Attack", clamped);
        AttackField.SetTextWithoutNotify(clamped);
    }

    /// <summary>
    /// Same rules as SetAttack, applied to the Defence key and field.
    /// </summary>
    public void SetDefence(string defence)
    {
        int value;
        // Unparsable input keeps the current value.
        if (!int.TryParse(defence, out value)) value = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Defence"));
        string clamped = string.Format("{0}", Mathf.Clamp(value, 1, 100));
        NetworkHandler.Instance.NowLobby.SetData("Defence", clamped);
        DefenceField.SetTextWithoutNotify(clamped);
    }

    public void Run()
    {
        // Runs only when every member is ready, and at most once.
        if (AllReady() == false)
        {
            return;
        }
        if (StartRun)
        {
            return;
        }
        StartRun = true;

        ulong steamID = 0;
        CustomLogoData teamLogo = new CustomLogoData();
        string teamName = "";
        var nh = NetworkHandler.Instance;
        // The lobby is closed to new joins before the opponent is picked.
        nh.NowLobby.SetJoinable(false);
        // The first member that is not the owner is taken. If there is none, steamID stays 0 and
        // the logo and name stay empty, and RunServer still builds the match with those values.
        foreach (var member in nh.NowLobby.Members)
        {
            if (member.Id != nh.NowLobby.Owner.Id)
            {
                Debug.Log(string.Format("steamid Found: {0}", member.Id));
                steamID = member.Id;
                teamLogo = new CustomLogoData(System.Convert.FromBase64String(nh.NowLobby.GetMemberData(member, "TeamSymbol")));
                teamName = nh.NowLobby.GetMemberData(member, "TeamName");
                break;
            }
        }
        RunServer(steamID, teamLogo, teamName, false);
    }

    /// <summary>
    /// Builds the match into Store.Global in a fixed order that the later indexed Get calls rely
    /// on: PatchOrderData, NameData, the first TodayData, ChampionPatch, TeamInfo 0 for this
    /// player, TeamInfo 1 for the opponent, a second TodayData, the ban-pick data and
    /// MultiplayData. isLocal is only passed on to RunRoutine.
    /// </summary>
    public void RunServer(ulong? steamID, CustomLogoData teamLogo, string teamName, bool isLocal)
    {
        Store.Global.Add(new PatchOrderData());
        Store.Global.Add(new NameData());
        // The first TodayData takes PlayerCount from the lobby and gets three strategy slots, with
        // combo and distance strategies enabled.
        var today = new TodayData(0, new UnityRandom(), TodayData.FirstSeason)
        {
            IsPlayTutorial = true,
            PlayerCount = int.Parse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount")),
        };
        today.Facility.MaxStrategy = 3;
        today.Facility.CanUseComboStrategy = true;
        today.Facility.CanUseDistanceStrategy = true;
        Store.Global.Add(today);
        Store.Global.Add(new ChampionPatch());
        // TeamInfo 0 uses this machine's own team data and becomes the blue team in the schedule
        // below.
        Store.Global.Add(new TeamInfo
        {
            Symbol = -1,
            CustomLogo = CommonStore.Data.TeamLogo,
            Hair = CommonStore.Data.CoachHair,
            NameKey = CommonStore.Data.TeamName,
            UseKey = true,
            LastPlayer = SDK.Matchmaking.Id
        });
        // TeamInfo 1 carries the opponent's logo, name and id gathered by Run; it has no Hair set.
        Store.Global.Add(new TeamInfo
        {
            Symbol = -1,
            CustomLogo = teamLogo,
            NameKey = teamName,
            UseKey = true,
            LastPlayer = steamID
        });
        Store.Global.Add(new TodayData(0, new UnityRandom(), TodayData.FirstSeason)
        {
            IsPlayTutorial = true,
            PlayerCount = int.Parse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount")),
            CoachName = "",
            CoachHair = 1
        });
        Store.Global.Add(Detail.BanpickData);
        // From here on, today refers to the second TodayData, so these facility settings and the
        // Patch value set at the end apply to it.
        today = Store.Global.Get<TodayData>(1);
        today.Facility.MaxStrategy = 3;
        today.Facility.CanUseComboStrategy = true;
        today.Facility.CanUseDistanceStrategy = true;
        Store.Global.Add(new MultiplayData
        {
            Type = MultiplayType.SingleMatch,
            SingleMatch = new SingleMatchConfig
            {
                IsDraft = NetworkHandler.Instance.NowLobby.GetData("AthleteType") == "Draft"
            }
        });
        // The default champion pool holds every champion index. A Custom setting replaces it with
        // the JSON list the lobby holds under UsingChamp.
        UsingChampData usingChamp = new UsingChampData();
        usingChamp.Init();
        if (NetworkHandler.Instance.NowLobby.GetData("ChampionUseType") == "Custom")
        {
            usingChamp = JsonConvert.DeserializeObject<UsingChampData>(NetworkHandler.Instance.NowLobby.GetData("UsingChamp"));
        }
        Store.Global.Get<PatchOrderData>(0).SetInMulti(usingChamp);
        // Custom balance applies each champion patch from the Base64 BalanceChamp data onto the
        // ChampionPatch added earlier.
        if (NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType") == "Custom")
        {
            foreach (var patch in BalanceChampData.FromBase64(NetworkHandler.Instance.NowLobby.GetData("BalanceChamp")).Champions)
            {
                Store.Global.Get<ChampionPatch>(0).ApplyPatch(patch);
            }
        }

        // Equal mode gives each team exactly four athletes with the lobby's attack and defence,
        // regardless of PlayerCount. Each athlete gets a random look from HairConfig, is added to
        // the store, is attached to its team and is moved to the first team.
        if (!Store.Global.Get<MultiplayData>(0).SingleMatch.IsDraft)
        {
            var attack = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Attack"));
            var defence = int.Parse(NetworkHandler.Instance.NowLobby.GetData("Defence"));
            for (int i = 0; i < 4; i++)
            {
                var isPlayer = true;
                var stat = new AthleteStat
                {
                    Attack = ExpValue.ByStatValue(attack),
                    Defence = ExpValue.ByStatValue(defence),
                    Exp = new List<ChampionExp>()
                };
                var athlete = new Athlete(isPlayer, stat, new UnityRandom())
                {
                    Look = AthleteLooks.CreateRandom(HairConfig, new UnityRandom())
                };
                Store.Global.Add(athlete);
                Store.Global.Get<TeamInfo>(0).AddAthlete(athlete);
                athlete.ChangeBelong(AthleteBelong.FirstTeam);
            }
            for (int i = 0; i < 4; i++)
            {
                var isPlayer = true;
                var stat = new AthleteStat
                {
                    Attack = ExpValue.ByStatValue(attack),
                    Defence = ExpValue.ByStatValue(defence),
                    Exp = new List<ChampionExp>()
                };
                var athlete = new Athlete(isPlayer, stat, new UnityRandom())
                {
                    Look = AthleteLooks.CreateRandom(HairConfig, new UnityRandom())
                };
                Store.Global.Add(athlete);
                Store.Global.Get<TeamInfo>(1).AddAthlete(athlete);
                athlete.ChangeBelong(AthleteBelong.FirstTeam);
            }
        }
        else
        {
            var playerCount = int.Parse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount"));
            // Draft mode only fills a pool. Each side gets PlayerCount plus one extra, or plus two
            // when PlayerCount is 4, so counts of 2, 3 and 4 produce 6, 8 and 12 athletes in
            // total.
            var subPlayerCount = playerCount == 4 ? playerCount + 2 : playerCount + 1;
            var athleteLevel = int.Parse(NetworkHandler.Instance.NowLobby.GetData("AthleteLevel"));
            for (int i = 0; i < subPlayerCount * 2; i++)
            {
                // AthleteLevel 1 to 5 selects AthleteConfig[0] to [4], so the list needs an entry
                // for the chosen level.
                Store.Global.Add(AthleteConfig[athleteLevel - 1].CreateAthlete(99, new UnityRandom()));
            }
        }
        // Blue is team 0 (this player) and red is team 1 (the opponent).
        Store.Global.Add(new MatchSchedule
        {
            BlueTeam = Store.Global.Get<TeamInfo>(0),
            RedTeam = Store.Global.Get<TeamInfo>(1),
            NeedWin = int.Parse(NetworkHandler.Instance.NowLobby.GetData("NeedWin")),
            PlayerCount = int.Parse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount")),
            MatchInfoKey = "match.practice"
        });
        today.Patch = 99;
        StartCoroutine(RunRoutine(isLocal));
    }

    System.Collections.IEnumerator RunRoutine(bool isLocal)
    {
        var handler = NetworkHandler.Instance;
        // StartGame is called right after the server opens. The routine then polls once per frame
        // until a connection exists and waits two more seconds before handing off.
        handler.OpenServer(isLocal);
        StartGame();
        while (SDK.Matchmaking.ConnectedCount < 1)
        {
            Debug.Log("wait connect..");
            yield return null;
        }
        yield return new WaitForSeconds(2);
        // RunCount rises here, so IsReady values from this run no longer match and each guest must
        // ready again for the next run.
        handler.NowLobby.SetData("RunCount", "" + (int.Parse(handler.NowLobby.GetData("RunCount")) + 1));
        var sceneName = Store.Global.Get<MultiplayData>(0).SingleMatch.IsDraft ? "SingleMatchDraftScene" : "MatchScene";
        MatchFlowHandler.Instance.InitMatchFlow();
        // The host is player 0 and the first connection becomes the client player. The store
        // snapshot is sent ahead of the scene change, and the host then loads the same scene.
        NetworkHandler.PlayerIndex = 0;
        Debug.Log(string.Format("other id: {0}", SDK.Matchmaking.GetConnectionByIndex(0).Id));
        handler.SetClientPlayerIndex(SDK.Matchmaking.GetConnectionByIndex(0).Id);
        handler.SendToPlayer(1, new StoreSyncPacket { Data = Store.Global.Data });
        handler.SendToPlayer(1, new ChangeScenePacket { SceneName = sceneName });
        SceneManager.LoadScene(sceneName);
    }
}
