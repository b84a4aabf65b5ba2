/*
 * Runs one multi-set match scene: it finds today's schedule entry, resets state for each set,
 * drives ban/pick through an IBanPick engine and the ban/pick view, starts the simulated Game in
 * GameView, scores the set and then moves to the locker room, the next set or the next day.
 * Offline, Process, EndMatch and CloseMatch advance the flow directly. Online, the same methods
 * send MatchFlowProcessPacket steps to the server, and the static packet handlers at the end call
 * back into the single Instance. The Set number's parity decides whether Team1 or Team2 plays
 * blue, so every per-side tally is mapped back to the fixed Team1 and Team2 counters. Phase gates
 * which input Process reacts to, and tutorial callbacks are what move it forward.
 */
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Samoyed.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Banpick;
using Newtonsoft.Json;

/// <summary>
/// Start stores this component in the static Instance, which every packet handler below
/// dereferences, so the handlers only work after Start has run.
/// </summary>
public class MatchHandler : MonoBehaviour {
    public Config Config;

    public NewsImageHandler NewsHandler;
    public CameraSetter Setter;
    public GameView View;
    public InputHandler Input;
    public List<MatchAthleteSlot> BlueAthletes;
    public List<MatchAthleteSlot> RedAthletes;
    public RectTransform BluePanel;
    public RectTransform RedPanel;

    public GameObject Blocked;
    public MatchPhase Phase;
    public GameObject Swap;
    public SwapHandler SwapHandler;
    public AudioClip BanPick;

    public AudioClip Battle;
    protected Game Game;

    /// <summary>
    /// Set wins needed to take the match; Init and InitDefaultInfo overwrite it from Match.NeedWin.
    /// </summary>
    public int WinMatch = 1;
    /// <summary>
    /// One-based set counter. Odd sets put Team1 on blue and even sets put Team2 on blue. Only
    /// CloseMatch advances it, and only when the match continues.
    /// </summary>
    private int Set = 1;
    private IBanPick Banpick;
    /// <summary>
    /// Kills in the current set by side; InitDefaultInfo resets them at the start of each set.
    /// </summary>
    public int BlueScore;
    public int RedScore;
    /// <summary>
    /// Summed damage per side; HandleDamage recomputes these each frame, but only in Damage event
    /// matches.
    /// </summary>
    public int BlueDeal;
    public int RedDeal;

    /// <summary>
    /// Set wins and cumulative kills kept by fixed team identity rather than by side;
    /// InitDefaultInfo does not reset them, so they carry across sets.
    /// </summary>
    private int Team1Match;
    private int Team2Match;
    private int Team1Kill;
    private int Team2Kill;
    /// <summary>
    /// Example: in Set 1, 1 % 2 is 1, so Team1 is blue; in Set 2, Team2 is blue and Team1 is red.
    /// </summary>
    public TeamInfo BlueTeam => Set % 2 == 0 ? Team2 : Team1;
    public TeamInfo RedTeam => Set % 2 == 0 ? Team1 : Team2;
    public GameRule GetRule() => Rule;
    /// <summary>
    /// Interleaves the slots as blue0, red0, blue1, red1 and so on for PlayerCount pairs. Both slot
    /// lists must hold at least PlayerCount entries.
    /// </summary>
    public List<Athlete> AthleteInGame {
        get {
            List<Athlete> athletes = new List<Athlete>();
            for (var i = 0; i < Match.PlayerCount; i++) {
                athletes.Add(BlueAthletes[i].GetInfo());
                athletes.Add(RedAthletes[i].GetInfo());
            }

            return athletes;
        }
    }
    /// <summary>
    /// Reset to zero every set by InitDefaultInfo. EndMatch grants the Unfair achievement when it
    /// is still zero in a four-player match.
    /// </summary>
    public int EnemyUltOn;
    [System.NonSerialized]
    public TeamInfo Team1;
    [System.NonSerialized]
    public TeamInfo Team2;
    public StadiumIntro Intro;
    public MatchResultPanel ResultPanel;
    public MatchSelectPanel SelectPanel;
    public MatchSelectPanel MultiSelectPanel;
    public StrategyPanel StrategyPanel;
    public LockerRoom LockerRoom;
    public GameObject BanPickPanel;
    public MatchHeader HeadPanel;
    public MatchRankBoard FinalResult;
    public MatchKillLogList KillLogList;
    public TutorialHandler Tutorial;

    public GameObject Extend;

    public RectTransform ExtendBar;
    public RectTransform ExtendBG;

    public GameObject SuddenDeath;
    public RectTransform ExtendNumber;
    public GameObject SurrenderUI;

    public GameObject ExtendEffect;
    public GameObject SuddenDeathEffect;
    public GameObject Downsampling;

    /// <summary>
    /// Game events queued for the next set. FilterEvent prunes them, StartMatch hands them to Game,
    /// and they are cleared once a set closes.
    /// </summary>
    public readonly List<IGameEvent> Events = new List<IGameEvent>();

    protected GameRule Rule = new GameRule();

    public int NowSet => Set;
    /// <summary>
    /// Ban/pick search depth used when the schedule has no Competition.
    /// </summary>
    public int PracticeK;

    /// <summary>
    /// One list of champion names per played set, appended by StartMatch, so index i holds set i +
    /// 1. The fearless modes in InitDefaultInfo read these lists.
    /// </summary>
    public List<List<string>> Team1Picks = new List<List<string>>();
    public List<List<string>> Team2Picks = new List<List<string>>();

    public GameObject WaitPanel;

    public MatchSchedule GetSchedule() => Match;

    public int MultiTime;
    public GameObject MultiSwapTimeLimit;
    public Image Fade;
    /// <summary>
    /// Athletes from the first set's lineups; stays null until the first set starts, so IsChange
    /// returns false before then.
    /// </summary>
    [System.NonSerialized]
    private HashSet<Athlete> FirstPlayer;

    /// <summary>
    /// Resolves Match, then either starts the intro locally or reports Ready to the server.
    /// Offline, it looks for today's schedule involving team ID 0 and falls back to the practice
    /// schedule. Online PvE takes stored schedule 0; otherwise it looks for today's schedule
    /// involving the local player's index.
    /// </summary>
    protected virtual void Init() {
        var network = NetworkHandler.Instance;
        if (network.State == NetworkConnectState.Offline) {
            var today = Store.Global.Get<TodayData>(0);
            // Run = 1 makes RunNextRoutine's query also count today's schedules, not just earlier
            // days.
            today.Time.Run = 1;
            Match = Store.Global.QuerySingle<MatchSchedule>(m => (m.BlueTeam?.ID == 0 || m.RedTeam?.ID == 0)
                && m.Date.Season == today.Time.Season
                && m.Date.Day == today.Time.Day);

            // No schedule today for the player's team, so a practice match is played instead.
            if (Match == null) Match = Store.Global.Get<PracticeMatchSchedule>(0);
            GameRunner.RunOthers(Store.Global.Get<TeamInfo>(0));
        } else {
            if (Store.Global.Get<MultiplayData>(0).Type == MultiplayType.Pve) {
                Match = Store.Global.Get<MatchSchedule>(0);
            } else {
                var index = NetworkHandler.PlayerIndex;
                var today = Store.Global.Get<TodayData>(0);
                today.Time.Run = 1;
                // QuerySingle needs exactly one match for this team today; the result is
                // dereferenced at Team1 without a null check.
                Match = Store.Global.QuerySingle<MatchSchedule>(s
                                         => (s.BlueTeam?.ID == index || s.RedTeam?.ID == index)
                                         && s.Date.Season == today.Time.Season
                                         && s.Date.Day == today.Time.Day);
            }

        }

        // Team1 and Team2 are fixed to the schedule's sides here; from now on only Set decides
        // which of them is blue.
        Team1 = Match.BlueTeam;
        Team2 = Match.RedTeam;
        WinMatch = Match.NeedWin;
        // Online, the server's reply packets drive the next steps, so nothing more is set up
        // locally.
        if (network.State == NetworkConnectState.Offline) {
            InitDefaultInfo();
            Intro.Run(Match);
        } else {
            NetworkHandler.Instance.SendToServer(new MatchFlowProcessPacket {
                Step = (MatchFlowStep.Ready, 0)
            });
        }
    }

    [System.NonSerialized]
    protected MatchSchedule Match;

    private static MatchHandler Instance;

    /// <summary>
    /// Instance is set first so packet handlers can reach this object. Y always routes to Process,
    /// and View opens the strategy panel only in the Ready phase with no focus context open.
    /// </summary>
    private void Start() {
        Instance = this;
        AudioHandler.PlayBGM(BanPick);
        Input.BindButton(ButtonType.Y, 0, Process);
        Input.BindButton(ButtonType.View, _ => Phase == MatchPhase.Ready && FocusStack.Context == null, OpenStrategy);
        Init();
    }

    /// <summary>
    /// Starts the lineup selection step for a set. The panel stays non-interactive until the select
    /// tutorial finishes, and only the callback sets Phase to Select, so Process ignores Y until
    /// then.
    /// </summary>
    public void InitSelect() {
        AudioHandler.PlayBGM(BanPick);
        InitDefaultInfo();
        var multi = NetworkHandler.Instance.State.IsInGame();
        var panel = multi ? MultiSelectPanel : SelectPanel;
        panel.Init(Match, Set);
        Phase = MatchPhase.Tutorial;
        panel.GetComponent<CanvasGroup>().interactable = false;
        Tutorial.Select(() => {
            // Online, the camera and intro object are prepared here because the offline intro path
            // is not taken.
            if (NetworkHandler.Instance.State.IsInGame()) {
                LockerRoom.Setter.Set();
                Intro.gameObject.SetActive(true);
            }
            panel.GetComponent<CanvasGroup>().interactable = true;
            Phase = MatchPhase.Select;
            if (InputHandler.IsPad) panel.GetComponent<UIElement>().TriggerFocus();
        });
    }

    /// <summary>
    /// Maps an event match type to the rule the Game is built with. The numbers are passed through
    /// to PatchRule unchanged. Unlisted types, such as CategoryBan and Lose, get a plain GameRule
    /// and are handled elsewhere.
    /// </summary>
    protected GameRule CreateRule(EventMatchData match) {
        switch (match.Type) {
            case EventMatchType.FastMove:
                return new PatchRule { MoveSpeed = 3 };
            case EventMatchType.FastCast:
                return new PatchRule { SkillFrame = -80 };
            case EventMatchType.FastAttack:
                return new PatchRule { Attack = -50, AttackFrame = -50 };
            case EventMatchType.SlowAttack:
                return new PatchRule { Attack = 100, AttackFrame = 100 };
            case EventMatchType.Defence:
                return new PatchRule { Defence = 200 };
            case EventMatchType.Weak:
                return new AthleteRule();
            case EventMatchType.SpeedGame:
                return new SettingRule();
            case EventMatchType.Damage:
                return new DamageRule();
            default:
                return new GameRule();
        }
    }


    /// <summary>
    /// Per-set reset, called by both InitSelect and InitBanpick. It resets the header and view,
    /// creates a fresh ban/pick engine, applies fearless, global and event bans, builds a new Game,
    /// then fills the athlete slots. Side-dependent values use BlueTeam and RedTeam, which already
    /// reflect the current Set.
    /// </summary>
    private void InitDefaultInfo() {
        var playerCount = Match.PlayerCount;
        WinMatch = Match.NeedWin;
        BlueScore = 0;
        RedScore = 0;
        EnemyUltOn = 0;

        HeadPanel.InitTeam(BlueTeam, RedTeam);
        HeadPanel.UpdateSetInfo(Match);

        HeadPanel.RebuildScore(BlueScore, RedScore);
        // Set wins are shown per side, so Team1's count goes to whichever side Team1 plays this
        // set.
        HeadPanel.RebuildMatch(WinMatch, BlueTeam == Team1 ? Team1Match : Team2Match, RedTeam == Team1 ? Team1Match : Team2Match);

        View.ResetAll();
        BluePanel.GetComponent<CanvasGroup>().interactable = false;
        RedPanel.GetComponent<CanvasGroup>().interactable = false;

        HeadPanel.RoundInfo.gameObject.SetActive(true);

        Extend.SetActive(false);

        // The extension bar is restored to full background width so HandleFrame shrinks it from
        // 100 percent.
        ExtendBar.sizeDelta = new Vector2(ExtendBG.rect.width, ExtendBar.sizeDelta.y);
        ExtendNumber.gameObject.SetActive(false);
        SuddenDeath.SetActive(false);
        if (SurrenderUI) {
            SurrenderUI.SetActive(false);
        }
        var today = Store.Global.Get<TodayData>(0);
        var patch = today.Patch;
        // The opponent of the local player; that team's stored network guides the AI side of
        // ban/pick.
        var otherTeamID = BlueTeam.ID == NetworkHandler.PlayerIndex ? RedTeam.ID : BlueTeam.ID;
        var network = Store.Global.GetNetwork(otherTeamID);
        
        // UseNewAI picks MtcsBanPick, fed patch win and loss counts; otherwise MonteBanPick is
        // used. Both get a fresh random seed, and their depth comes from the competition or from
        // PracticeK.
        if (Store.Global.UseNewAI) {
            this.Banpick = new MtcsBanPick( network as Banpick.ML.PredictionModel, Config.Game, patch, new RandomWrapper(Random.Range(0, 100000000)), Store.Global.Get<ChampionPatch>(0).GetWinCnts(), Store.Global.Get<ChampionPatch>(0).GetLoseCnts(), today.BanpickRule, 0.4f, Match.Competition == null ? PracticeK : Match.Competition.BanpickDepth);
        } else {
            this.Banpick = new MonteBanPick(network, Config.Game, patch, new RandomWrapper(Random.Range(0, 100000000)), today.BanpickRule, Match.Competition == null ? PracticeK : Match.Competition.BanpickDepth);
        }
        if (today.GlobalBan != null) {
            this.Banpick.GlobalBan(Config.Game.GetChampionByName(today.GlobalBan));
        }
        var bpdata = Store.Global.Get<BanpickModeData>(0);
        switch (bpdata.Mode) {
            case FearlessMode.Soft:
                // Soft fearless covers the last ApplyRound finished sets. Example: Set 3 with
                // ApplyRound 1 gives i from max(0, 3 - 1 - 1) = 1 to below 2, so only set 2's
                // picks apply. Each team's earlier picks go to the ban call for the side that team
                // plays now.
                for (var i = Mathf.Max(0, Set - 1 - bpdata.ApplyRound); i < Set - 1; ++i) {
                    if (Team1.ID == BlueTeam.ID) {
                        foreach (var championName in Team1Picks[i]) {
                            Banpick.BlueBan(Config.Game.GetChampionByName(championName));
                        }
                        foreach (var championName in Team2Picks[i]) {
                            Banpick.RedBan(Config.Game.GetChampionByName(championName));
                        }
                    } else {
                        foreach (var championName in Team1Picks[i]) {
                            Banpick.RedBan(Config.Game.GetChampionByName(championName));
                        }
                        foreach (var championName in Team2Picks[i]) {
                            Banpick.BlueBan(Config.Game.GetChampionByName(championName));
                        }
                    }
                }
                break;
            case FearlessMode.Hard:
                // Hard fearless uses the same window of sets but bans every earlier pick from both
                // teams globally.
                for (var i = Mathf.Max(0, Set - 1 - bpdata.ApplyRound); i < Set - 1; ++i) {
                    foreach (var championName in Team1Picks[i]) {
                        Banpick.GlobalBan(Config.Game.GetChampionByName(championName));
                    }
                    foreach (var championName in Team2Picks[i]) {
                        Banpick.GlobalBan(Config.Game.GetChampionByName(championName));
                    }
                }
                break;
        }
        var championInfos = Store.Global.Config.Game.GetChampionsByPatch(patch);
        // A CategoryBan event globally bans every champion of that category in the current patch.
        // Rule changes only for event matches; otherwise it keeps its previous value.
        if (Match?.EventMatch != null) {
            if (Match.EventMatch.Type == EventMatchType.CategoryBan) {
                foreach (var champion in championInfos) {
                    if (champion.Category == Match.EventMatch.Category) {
                        Banpick.GlobalBan(champion);
                    }
                }
            }
            Rule = CreateRule(Match.EventMatch);
        }

        Banpick.SetStrategy(BlueTeam.Strategy, RedTeam.Strategy);
        // The set index passed is the number of finished sets plus one, for example 3 after a 1-1
        // score.
        Game = new Game(playerCount, Team1Match + Team2Match + 1,
            WinMatch, Config.Game, BlueTeam, RedTeam, new RandomWrapper(Random.Range(0, 100000000)), true, Rule);


        // The UI has four slots per side; slots from playerCount up are hidden.
        for (var i = playerCount; i < 4; i++) {
            BlueAthletes[i].gameObject.SetActive(false);
            RedAthletes[i].gameObject.SetActive(false);
        }

        // First-team athletes fill the slots in list order, so each team needs at least
        // playerCount of them. The same athletes are registered with the engine on their side.
        var blue = BlueTeam.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).ToList();
        var red = RedTeam.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).ToList();
        for (var i = 0; i < playerCount; i++) {
            BlueAthletes[i].Init(blue[i]);
            RedAthletes[i].Init(red[i]);
            Banpick.Add(blue[i], TeamType.Blue);
            Banpick.Add(red[i], TeamType.Red);
        }

        var banRectTransform = BanPickPanel.GetComponent<RectTransform>();
        // The ban panel is parked one full height down so InitBanpickRoutine can slide it up to 0.
        banRectTransform.anchoredPosition = new Vector2(0, -banRectTransform.rect.height);
    }

    private void TestMode() {
        View.PlaySpeed = 10;
    }

    /// <summary>
    /// Snaps both side panels to x = 0, then hides only the panel of the given team.
    /// </summary>
    public void ResetPanelPos(TeamType team) {
        BluePanel.anchoredPosition = new Vector2(0, BluePanel.anchoredPosition.y);
        RedPanel.anchoredPosition = new Vector2(0, RedPanel.anchoredPosition.y);
        if (team == TeamType.Blue) BluePanel.gameObject.SetActive(false);
        else RedPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts a set's ban/pick step. The view is initialized for the local player's side, every
    /// other panel is hidden, and the entry animation runs as a coroutine.
    /// </summary>
    public void InitBanpick() {
        InitDefaultInfo();

        var today = Store.Global.Get<TodayData>(0);
        var bp = today.BanpickRule;
        var patch = today.Patch;
        var team = BlueTeam.ID == NetworkHandler.PlayerIndex ? TeamType.Blue : TeamType.Red;
        BanPickPanel.GetComponent<BanPickView>().Init(Match, bp, patch, team);

        WaitPanel.SetActive(false);
        SelectPanel.gameObject.SetActive(false);
        MultiSelectPanel.gameObject.SetActive(false);
        StrategyPanel.gameObject.SetActive(false);
        BanPickPanel.SetActive(true);
        BluePanel.gameObject.SetActive(true);
        RedPanel.gameObject.SetActive(true);

        StartCoroutine(InitBanpickRoutine());
    }

    /// <summary>
    /// The block overlay fades in over 0.6 s. The side panels and header then slide in together,
    /// and the 1 s wait covers their 0.6 s moves before the camera and downsampling are set. Phase
    /// becomes BanPick only in the tutorial callback, after the ban panel has slid into place.
    /// </summary>
    private IEnumerator InitBanpickRoutine() {
        Blocked.SetActive(true);
        var blockImg = Blocked.GetComponent<Image>();
        // Alpha starts at 0 so the fade begins fully transparent.
        blockImg.color = new Color(blockImg.color.r, blockImg.color.g, blockImg.color.b, 0f);
        yield return UIAnimations.Ease(0, 1, EasingFunction.Ease.EaseOutExpo, 0.6f, alpha => {
            blockImg.color = new Color(blockImg.color.r, blockImg.color.g, blockImg.color.b, alpha);
        });

        var blueRoutine = UIAnimations.Move(BluePanel, BluePanel.anchoredPosition, new Vector2(0, BluePanel.anchoredPosition.y), EasingFunction.Ease.EaseOutCirc, 0.6f);
        var redRoutine = UIAnimations.Move(RedPanel, RedPanel.anchoredPosition, new Vector2(0, RedPanel.anchoredPosition.y), EasingFunction.Ease.EaseOutCirc, 0.6f);
        HeadPanel.MoveDown(0.6f);
        StartCoroutine(blueRoutine);
        StartCoroutine(redRoutine);
        yield return new WaitForSeconds(1f);

        Setter.Set();
        // Downsampling is enabled only on screens shorter than 1080 pixels.
        Downsampling.SetActive(Screen.height < 1080);

        Intro.gameObject.SetActive(false);

        var rectTransform = BanPickPanel.GetComponent<RectTransform>();
        yield return UIAnimations.Move(rectTransform, rectTransform.anchoredPosition, new Vector2(0, 0), EasingFunction.Ease.EaseOutCirc, 0.6f);

        yield return new WaitForSeconds(0.5f);
        Tutorial.Banpick(() => {
            Phase = MatchPhase.BanPick;
            BanPickPanel.GetComponent<BanPickView>().ChangeState();
        });
    }

    /// <summary>
    /// Always opens the strategy of the local player's team, matched by PlayerIndex, whichever side
    /// it plays.
    /// </summary>
    public void OpenStrategy() {
        StrategyPanel.Init(Team1.ID == NetworkHandler.PlayerIndex ? Team1 : Team2);
    }

    /// <summary>
    /// Advances the flow on Y. Nothing happens while a focus context is open, and only the Ready
    /// and Select phases react. Online, each press sends one step to the server and waits for its
    /// packet. Offline, Ready starts the set at once, and Select hands over to the intro (set 1) or
    /// the locker room (later sets).
    /// </summary>
    public void Process() {
        if (FocusStack.Context != null) return;
        switch (Phase) {
            case MatchPhase.Ready: {
                if (NetworkHandler.Instance.State.IsInGame()) {
                    WaitPanel.SetActive(true);
                    // Moving to WaitBanPick leaves Process with no matching case, so repeated
                    // presses do not resend the step; the server's MatchStartPacket then calls
                    // StartMatch.
                    Phase = MatchPhase.WaitBanPick;
                    NetworkHandler.Instance.SendToServer(new MatchFlowProcessPacket {
                        Step = (MatchFlowStep.Game, 0)
                    });
                } else {
                    StartMatch();
                }
                break;
            }
            case MatchPhase.Select: {
                if (NetworkHandler.Instance.State.IsInGame()) {
                    // send to server
                    WaitPanel.SetActive(true);
                    Phase = MatchPhase.WaitBanPick;
                    NetworkHandler.Instance.SendToServer(new MatchFlowProcessPacket {
                        Step = (MatchFlowStep.Banpick, 0)
                    });
                } else {
                    Phase = MatchPhase.WaitBanPick;
                    SelectPanel.gameObject.SetActive(false);

                    // Events are pruned against the lineup just confirmed, before the next screen
                    // takes over.
                    FilterEvent();
                    if (Set == 1) {
                        Intro.AfterSelect();
                    } else {
                        LockerRoom.AfterSelect(Match.PlayerCount);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Takes the first PlayerCount athletes of each team in their current order after swaps. It
    /// drops athlete-targeted events whose target is in neither lineup and keeps every other event.
    /// </summary>
    private void FilterEvent() {
        var bluePlayers = BlueTeam.Athletes.Take(Match.PlayerCount).ToList();
        var redPlayers = RedTeam.Athletes.Take(Match.PlayerCount).ToList();
        Events.RemoveAll(e => e is IAthleteTargetGameEvent a
                              && !bluePlayers.Contains(a.Target)
                              && !redPlayers.Contains(a.Target));
    }

    /// <summary>
    /// Settles a finished set. In Lose events, fewer kills wins; in Damage events, more damage
    /// dealt wins; otherwise more kills wins. Every tie goes to Red: for example, 3 to 3 kills
    /// gives the set to Red. The winner's fixed Team1 or Team2 counter is then incremented.
    /// </summary>
    public virtual void EndMatch() {
        Phase = MatchPhase.EndMatch;
        TeamType winTeam;
        if (Match?.EventMatch?.Type == EventMatchType.Lose) {
            if (BlueScore < RedScore) {
                winTeam = TeamType.Blue;
                if (BlueTeam == Team1)
                    Team1Match++;
                else
                    Team2Match++;
            } else {
                winTeam = TeamType.Red;
                if (RedTeam == Team1)
                    Team1Match++;
                else
                    Team2Match++;
            }
        } else if (Match?.EventMatch?.Type == EventMatchType.Damage) {
            if (BlueDeal > RedDeal) {
                winTeam = TeamType.Blue;
                if (BlueTeam == Team1)
                    Team1Match++;
                else
                    Team2Match++;
            } else {
                winTeam = TeamType.Red;
                if (RedTeam == Team1)
                    Team1Match++;
                else
                    Team2Match++;
            }
        } else {
            if (BlueScore > RedScore) {
                winTeam = TeamType.Blue;
                if (BlueTeam == Team1)
                    Team1Match++;
                else
                    Team2Match++;
            } else {
                winTeam = TeamType.Red;
                if (RedTeam == Team1)
                    Team1Match++;
                else
                    Team2Match++;
            }
        }

        // Offline bookkeeping: patch statistics, the opponent's ban/pick network, cumulative
        // kills, per-player results and the achievement check.
        if (!NetworkHandler.Instance.State.IsInGame()) {

            Store.Global.Get<TodayData>(0).IsPlayTutorial = true;
            Store.Global.Get<ChampionPatch>(0).ApplyMatchResult(Game);
            var otherTeamID = BlueTeam.ID == NetworkHandler.PlayerIndex ? RedTeam.ID : BlueTeam.ID;
            // The network is adjusted from the opponent's side, the one the AI played.
            Store.Global.AdjustNetwork(otherTeamID, Game, BlueTeam.ID == NetworkHandler.PlayerIndex ? TeamType.Red : TeamType.Blue);
            if (BlueTeam == Team1) {
                Team1Kill += BlueScore;
                Team2Kill += RedScore;
            } else {
                Team1Kill += RedScore;
                Team2Kill += BlueScore;
            }
            if (Match != null) {
                for (var i = 0; i < Match.PlayerCount; i++) {
                    var blueStat = BlueAthletes[i].Stat.Stat;
                    var redStat = RedAthletes[i].Stat.Stat;
                    Match.ApplyPlayerResult(Game, blueStat, BlueAthletes[i].GetInfo());
                    Match.ApplyPlayerResult(Game, redStat, RedAthletes[i].GetInfo());
                }
            }
            if (EnemyUltOn == 0 && Match.PlayerCount == 4) {
                SDK.Instance.AddStatInt("Unfair", 1);
                SDK.Instance.SetAchievement("30_UNFAIR");
            }
        }


        // Sent in both modes. Kills are always ordered as Team1 then Team2, whatever the sides.
        NetworkHandler.Instance.SendToServer(new MatchFlowProcessPacket {
            Step = (MatchFlowStep.GameEnd, (winTeam == TeamType.Blue ? BlueTeam : RedTeam).ID),
            Kills = BlueTeam == Team1 ? (BlueScore, RedScore) : (RedScore, BlueScore)
        });

        // The local player won when their team ID matches the team on the winning side.
        var isPlayerWin = (winTeam == TeamType.Blue && BlueTeam.ID == NetworkHandler.PlayerIndex) || (winTeam == TeamType.Red && RedTeam.ID == NetworkHandler.PlayerIndex);

        KillLogList.Clear();
        SurrenderUI.SetActive(false);
        HeadPanel.RebuildMatch(WinMatch, BlueTeam == Team1 ? Team1Match : Team2Match, RedTeam == Team1 ? Team1Match : Team2Match);
        // Both team-count arguments resolve to the current blue and red teams' set wins.
        ResultPanel.Init(isPlayerWin, BlueTeam, RedTeam, BlueTeam == Team1 ? Team1Match : Team2Match,
            RedTeam == Team2 ? Team2Match : Team1Match);
    }

    /// <summary>
    /// Surrendering is possible only during play and only offline.
    /// </summary>
    public void Surrender() {
        if (Phase != MatchPhase.InMatch) return;
        if (!NetworkHandler.Instance.State.IsInGame()) {
            RunSurrender(NetworkHandler.PlayerIndex);
        }
    }
    /// <summary>
    /// The surrendering team's opponent gets the set. This repeats EndMatch's network, kill and
    /// player bookkeeping without patch statistics or the achievement, resets the extension UI, and
    /// always shows the result as a loss.
    /// </summary>
    private void RunSurrender(int surrender) {
        View.Stop();
        Phase = MatchPhase.EndMatch;
        if (Team1.ID == surrender) {
            Team2Match++;
        } else {
            Team1Match++;
        }

        var otherTeamID = BlueTeam.ID == NetworkHandler.PlayerIndex ? RedTeam.ID : BlueTeam.ID;
        Store.Global.AdjustNetwork(otherTeamID, Game, BlueTeam.ID == NetworkHandler.PlayerIndex ? TeamType.Red : TeamType.Blue);
        if (BlueTeam == Team1) {
            Team1Kill += BlueScore;
            Team2Kill += RedScore;
        } else {
            Team1Kill += RedScore;
            Team2Kill += BlueScore;
        }
        if (Match != null) {
            for (var i = 0; i < Match.PlayerCount; i++) {
                var blueStat = BlueAthletes[i].Stat.Stat;
                var redStat = RedAthletes[i].Stat.Stat;
                Match.ApplyPlayerResult(Game, blueStat, BlueAthletes[i].GetInfo());
                Match.ApplyPlayerResult(Game, redStat, RedAthletes[i].GetInfo());
            }
        }

        KillLogList.Clear();
        SurrenderUI.SetActive(false);

        ExtendNumber.gameObject.SetActive(false);
        ExtendEffect.SetActive(false);
        SuddenDeath.SetActive(false);

        HeadPanel.RebuildMatch(WinMatch, BlueTeam == Team1 ? Team1Match : Team2Match, RedTeam == Team1 ? Team1Match : Team2Match);
        ResultPanel.Init(false, BlueTeam, RedTeam, BlueTeam == Team1 ? Team1Match : Team2Match, RedTeam == Team2 ? Team2Match : Team1Match);
    }

    /// <summary>
    /// Both delegate to GameRunner with the shared engine; the last flag is true in Lose events,
    /// where fewer kills wins.
    /// </summary>
    public Task<string> AutoBan(TeamType team) => GameRunner.RunBanpick(Banpick, team, false, Match?.EventMatch?.Type == EventMatchType.Lose);
    public Task<string> AutoPick(TeamType team) => GameRunner.RunBanpick(Banpick, team, true, Match?.EventMatch?.Type == EventMatchType.Lose);

    /// <summary>
    /// The player's side is whichever side team ID 0 plays this set; a loss returns the other side.
    /// </summary>
    private TeamType GetWinTeam(bool isPlayerWin) {
        var playerTeam = BlueTeam.ID == 0 ? TeamType.Blue : TeamType.Red;
        return isPlayerWin ? playerTeam : TeamTypeExt.Enemy(playerTeam);
    }

    /// <summary>
    /// Runs after a set's result. Offline, it gathers stats, grants fans for teams using UseKey,
    /// saves the set, and then ends the match or prepares the next set. Online, a finished PvE
    /// match closes the server or disconnects the client, another finished match shows the final
    /// board, and an unfinished match advances Set and sends Close.
    /// </summary>
    public void CloseMatch(bool isPlayerWin) {
        if (!NetworkHandler.Instance.State.IsInGame()) {
            var playerStats = new List<AthleteMatchStat>();
            for (var i = 0; i < Match.PlayerCount; i++) {
                var blueStat = BlueAthletes[i].Stat.Stat;
                var redStat = RedAthletes[i].Stat.Stat;
                playerStats.Add(new AthleteMatchStat { Stat = blueStat, AthleteID = BlueAthletes[i].GetInfo().ID });
                playerStats.Add(new AthleteMatchStat { Stat = redStat, AthleteID = RedAthletes[i].GetInfo().ID });
                if (BlueAthletes[i].GetInfo().Team.UseKey) {
                    BlueAthletes[i].GetInfo().AddFans(isPlayerWin);
                }
                if (RedAthletes[i].GetInfo().Team.UseKey) {
                    RedAthletes[i].GetInfo().AddFans(isPlayerWin);
                }
            }

            if (NewsHandler) {
                NewsHandler.OnSetEnd(Match, playerStats, isPlayerWin);
            }

            var stat = Game.SaveStat(Match, GetWinTeam(isPlayerWin), BlueScore, RedScore, playerStats);
            // Counters rise by one per set, so the winner reaches WinMatch exactly.
            if (Team1Match == WinMatch || Team2Match == WinMatch) {
                Match?.ApplyMatchResult(Team1Match, Team2Match, Team1Kill, Team2Kill);
                if (NewsHandler) {
                    NewsHandler.OnMatchEnd(Match, playerStats, Match.Winner.ID == 0);
                }
                if (Match?.EventMatch != null) {
                    var todayData = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);

                    var blueAthletes = BlueAthletes.Take(Match.PlayerCount)
                        .Select(s => s.GetInfo())
                        .ToList();
                    var redAthletes = RedAthletes.Take(Match.PlayerCount)
                        .Select(s => s.GetInfo())
                        .ToList();
                    var playerAthlete = BlueTeam.ID == 0 ? blueAthletes : redAthletes;
                    todayData.AddNews(new EventMatchReportNews(todayData.Time, Match, playerAthlete));
                }
                // Non-competition matches advance to the next day; competitions show the final
                // ranking instead.
                if (Match?.Competition == null) {
                    StartCoroutine(RunNextRoutine());
                } else {
                    FinalResult.Init();
                }
            } else {
                StartCoroutine(CollectData());
                // The int overload of Random.Range excludes the maximum, so 32 to 60 minutes pass.
                Store.Global.Get<TodayData>(0).AddMinute(Random.Range(32, 61));
                Phase = MatchPhase.LockerRoom;
                LockerRoom.Init(Match, stat, Set, isPlayerWin);

                Downsampling.SetActive(false);
                // LockerRoom.Init receives the old Set, and the increment comes after it, so the
                // next InitDefaultInfo sees the new Set with sides swapped.
                Set++;
                Events.Clear();
            }
        } else {
            if (Team1Match == WinMatch || Team2Match == WinMatch) {
                if (Store.Global.Get<MultiplayData>(0).Type == MultiplayType.Pve) {
                    if (NetworkHandler.Instance.State == NetworkConnectState.Server) {
                        NetworkHandler.Instance.CloseServer();
                        UnityEngine.SceneManagement.SceneManager.LoadScene("SingleMatchLobbyScene");
                    } else {
                        NetworkHandler.Instance.Disconnect();
                    }
                } else {
                    FinalResult.Init();
                }
            } else {
                Set++;
                Events.Clear();
                NetworkHandler.Instance.SendToServer(new MatchFlowProcessPacket {
                    Step = (MatchFlowStep.Close, 0)
                });
            }
        }
    }

    /// <summary>
    /// Advances to the next day after a non-competition match. The fade enumerator is created here
    /// but only runs when it is yielded near the end. Scene activation is held until the save
    /// finishes and loading reaches 0.9, the point where Unity waits when allowSceneActivation is
    /// false.
    /// </summary>
    private IEnumerator RunNextRoutine() {
        Fade.gameObject.SetActive(true);
        var ease = UIAnimations.Ease(0, 1, EasingFunction.Ease.EaseOutExpo, 1f, a => {
            Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, a);
        }); 
        var player = NetworkHandler.PlayerIndex;
        var today = Store.Global.Get<TodayData>(player);
        var playerTeam = Store.Global.Get<TeamInfo>(player);
        
        // Polls every frame until no schedule remains for this season before today (or today, with
        // Run == 1) that is not flagged IsPlaying and does not involve the player's team.
        while (Store.Global.Query<MatchSchedule>(m => m.Date.Season == today.Time.Season
                                                      && ((m.Date.Day < today.Time.Day)
                                                          || (m.Date.Day == today.Time.Day && today.Time.Run == 1))
                                                      && !m.IsPlaying
                                                      && m.BlueTeam != playerTeam && m.RedTeam != playerTeam).Count != 0) {
            yield return null;
        }
        
        TodayData.ToNext(default(UnityRandom));
        var op = SceneManager.LoadSceneAsync(FinalResult.InGameScene);
        op.allowSceneActivation = false;
        yield return BackWorker.RunInBackground(() => {
            Store.Global.SaveFile();
        });
        while (op.progress < 0.9f) {
            yield return null;
        }
        
        yield return ease;
        op.allowSceneActivation = true;
    }

    /// <summary>
    /// Posts the finished game's data only for competition matches. The body is the JSON from
    /// GameCollectData, sent as raw UTF-8 in place of the Post helper's own upload handler, and
    /// either the error or the reply is logged.
    /// </summary>
    private IEnumerator CollectData() {
        if (Game.IsEnd) {
            if (Match?.Competition == null) yield break;
            var data = new GameCollectData(Game);
            var json = JsonConvert.SerializeObject(data);
            var url = "https://telemetry.example/collect-data";
            using (var request = UnityWebRequest.Post(url, json)) {
                var jsonBinary = new System.Text.UTF8Encoding().GetBytes(json);
                request.uploadHandler = new UploadHandlerRaw(jsonBinary);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                yield return request.SendWebRequest();

                if (request.isNetworkError || request.isHttpError) {
                    Debug.Log(request.error);
                } else {
                    Debug.Log(request.downloadHandler.text);
                }
            }
        }
    }

    /// <summary>
    /// A ban is recorded in three places: the engine, the ban view and the Game's per-side ban list
    /// by name.
    /// </summary>
    public void BanChampion(TeamType team, string name) {
        Banpick.Ban(Config.Game.GetEntity<ChampionInfo>(name));
        BanPickPanel.GetComponent<BanPickView>().ApplyBan(Config.GetEntityViewInfo(name));
        if (team == TeamType.Blue) Game.BlueBan.Add(name);
        else Game.RedBan.Add(name);
    }

    /// <summary>
    /// True only for athletes missing from the first set's lineups, once those exist.
    /// </summary>
    public bool IsChange(Athlete athlete)
        => FirstPlayer != null && FirstPlayer.Contains(athlete) == false;

    /// <summary>
    /// Example: WinMatch 3 gives 3 * 2 - 2 = 4, so the fifth set at 2-2 is the last.
    /// </summary>
    public bool IsLastSet => Team1Match + Team2Match == WinMatch * 2 - 2;

    /// <summary>
    /// Game.AddChampion runs first to produce the champion ID the slot view needs; the engine then
    /// records the pick for that athlete.
    /// </summary>
    public void SelectChampion(TeamType team, int idx, string name) {
        var athlete = team == TeamType.Blue ? BlueAthletes[idx] : RedAthletes[idx];
        var championId = Game.AddChampion(name, team, athlete.GetInfo(), IsChange(athlete.GetInfo()));
        Banpick.Pick(Config.Game.GetEntity<ChampionInfo>(name), team, athlete.GetInfo());
        athlete.InitInfo(View, championId, name);
    }

    /// <summary>
    /// Prepares the swap step after ban/pick. Offline, the AI side's slots are reordered to the
    /// engine's best assignment. Interaction stays locked until the swap tutorial ends, and its
    /// callback sets Phase to Ready.
    /// </summary>
    public void InitMatch() {
        BanPickPanel.SetActive(false);
        View.Init(Game);

        SwapHandler.Init(BlueTeam.ID == NetworkHandler.PlayerIndex ? TeamType.Blue : TeamType.Red);
        Swap.SetActive(true);
        if (BlueTeam.ID == NetworkHandler.PlayerIndex) {
            BluePanel.GetComponent<CanvasGroup>().interactable = true;
        } else {
            RedPanel.GetComponent<CanvasGroup>().interactable = true;
        }

        if (!NetworkHandler.Instance.State.IsInGame()) {
            // The AI side is the one the local player is not on.
            var best = Banpick.GetBest(BlueTeam.ID == NetworkHandler.PlayerIndex ? TeamType.Red : TeamType.Blue, Match?.EventMatch?.Type == EventMatchType.Lose);
            var athletes = BlueTeam.ID == NetworkHandler.PlayerIndex ? RedAthletes : BlueAthletes;
            for (var i = 0; i < Match.PlayerCount; ++i) {
                // For each slot whose athlete is not on their best champion, the slot holding that
                // champion is swapped in; the lookup assumes every athlete appears in the engine's
                // result.
                var b = best.Find(bi => bi.Athlete == athletes[i].GetInfo());
                if (b.Champ.Name != athletes[i].Champion) {
                    for (var j = 0; j < Match.PlayerCount; ++j) {
                        if (b.Champ.Name == athletes[j].Champion) {
                            athletes[i].Swap(athletes[j]);
                            break;
                        }
                    }
                }
            }
        }

        if (InputHandler.IsPad) {
            if (BlueTeam.ID == NetworkHandler.PlayerIndex) {
                InputHandler.Focused = (BlueAthletes[0].gameObject);
            } else {
                InputHandler.Focused = (RedAthletes[0].gameObject);
            }
        }

        foreach (var athlete in BlueAthletes) {
            athlete.SwapCard.View();
        }
        foreach (var athlete in RedAthletes) {
            athlete.SwapCard.View();
        }
        Swap.GetComponent<CanvasGroup>().interactable = false;
        BluePanel.GetComponent<CanvasGroup>().interactable = false;
        RedPanel.GetComponent<CanvasGroup>().interactable = false;
        Tutorial.Swap(BlueTeam.ID == NetworkHandler.PlayerIndex, () => {
            Swap.GetComponent<CanvasGroup>().interactable = true;
            if (BlueTeam.ID == NetworkHandler.PlayerIndex) {
                BluePanel.GetComponent<CanvasGroup>().interactable = true;
            } else {
                RedPanel.GetComponent<CanvasGroup>().interactable = true;
            }

            Phase = MatchPhase.Ready;
            if (NetworkHandler.Instance.State.IsInGame()) {
                MultiSwapTimeLimit.SetActive(true);
            }
        });
    }

    protected void OnKill(KillEvent e) {
        if (e.Team == TeamType.Blue) {
            BlueKill();
        } else {
            RedKill();
        }
    }

    /// <summary>
    /// Starts a set. Strategies and queued events go into Game before View.Run, and the picks for
    /// fearless modes are recorded here. The first-set lineup is captured only when no set has been
    /// won yet. Play starts only when the game tutorial's callback sets View.IsPlay.
    /// </summary>
    void StartMatch() {
        ResultPanel.gameObject.SetActive(false);
        MultiSwapTimeLimit.SetActive(false);
        WaitPanel.SetActive(false);
        Game.SetStrategy(BlueTeam.Strategy, RedTeam.Strategy);
        foreach (var item in Events) {
            Game.AddEvent(item);
        }
        
        SwapHandler.Cancel();
        Swap.SetActive(false);
        Blocked.SetActive(false);
        HeadPanel.StartMatch();
        
        if (Match != null) {
            var bluePicks = new List<string>();
            var redPicks = new List<string>();

            // bluePicks always holds Team1's champions, so it is filled from the red slots when
            // Team1 plays red.
            if (Team1.ID == BlueTeam.ID) {
                for (var i = 0; i < Match.PlayerCount; ++i) {
                    bluePicks.Add(BlueAthletes[i].Champion);
                    redPicks.Add(RedAthletes[i].Champion);
                }
            } else {
                for (var i = 0; i < Match.PlayerCount; ++i) {
                    bluePicks.Add(RedAthletes[i].Champion);
                    redPicks.Add(BlueAthletes[i].Champion);
                }
            }

            Team1Picks.Add(bluePicks);
            Team2Picks.Add(redPicks);

            BluePanel.GetComponent<CanvasGroup>().interactable = false;
            RedPanel.GetComponent<CanvasGroup>().interactable = false;
            if (Team1Match + Team2Match == 0) {
                FirstPlayer = new HashSet<Athlete>();
                for (var i = 0; i < Match.PlayerCount; i++) {
                    FirstPlayer.Add(BlueAthletes[i].GetInfo());
                    FirstPlayer.Add(RedAthletes[i].GetInfo());
                }
            }

            for (var i = 0; i < Match.PlayerCount; ++i) {
                BlueAthletes[i].InitMatch();
                RedAthletes[i].InitMatch();
            }
        }
        AudioHandler.PlayBGM(Battle);
        if (NewsHandler) {
            NewsHandler.InitData();
        }

        KillLogList.Init(View);

        // Kills reach the scoreboard through OnKill from this subscription.
        View.Subscribe<KillEvent>(OnKill);
        View.Run();

        Phase = MatchPhase.Tutorial;
        Tutorial.Game(() => {
            View.IsPlay = true;
            Store.Global.Get<TodayData>(0).IsPlayTutorial = true;
            Phase = MatchPhase.InMatch;
        });
        InputHandler.Focused = null;
    }

    /// <summary>
    /// In Damage events the header shows damage instead, so a kill updates the count but not the
    /// display.
    /// </summary>
    public void BlueKill() {
        BlueScore++;
        if (Match?.EventMatch?.Type != EventMatchType.Damage) {
            HeadPanel.RebuildScore(BlueScore, RedScore);
        }
    }

    public void RedKill() {
        RedScore++;
        if (Match?.EventMatch?.Type != EventMatchType.Damage) {
            HeadPanel.RebuildScore(BlueScore, RedScore);
        }
    }

    /// <summary>
    /// Sums Dealing over every slot, hidden ones included, and shows a tenth with integer division,
    /// so 1234 displays as 123.
    /// </summary>
    private void HandleDamage() {
        if (Match?.EventMatch?.Type != EventMatchType.Damage) {
            return;
        }

        BlueDeal = 0;
        RedDeal = 0;
        foreach (var slot in BlueAthletes) {
            BlueDeal += slot.Stat.Stat.Dealing;
        }
        foreach (var slot in RedAthletes) {
            RedDeal += slot.Stat.Stat.Dealing;
        }
        HeadPanel.RebuildScore(BlueDeal / 10, RedDeal / 10);
    }

    /// <summary>
    /// Called once per simulation frame. At exactly ten seconds of frames, the offline surrender
    /// button appears. After GameLength, a ten-second extension bar shrinks to zero and then sudden
    /// death begins. The one-shot effects fire only when their UI was not already active.
    /// </summary>
    public virtual void HandleFrame(int frame) {
        if (frame == Config.Game.Setting.FramePerSecond * 10 && SurrenderUI && !NetworkHandler.Instance.State.IsInGame()) {
            SurrenderUI.SetActive(true);
        }

        HandleNumber(frame);
        HandleDamage();

        if (frame <= Config.Game.Setting.GameLength) return;
        HeadPanel.RoundInfo.gameObject.SetActive(false);

        if (!Extend.gameObject.activeSelf && !SuddenDeath.gameObject.activeSelf) {
            ExtendEffect.SetActive(true);
        }
        Extend.SetActive(true);

        var deltaTime = frame - Config.Game.Setting.GameLength;
        // Example with 60 frames per second: 300 frames past GameLength gives 1 - 300 / 600 = 0.5,
        // so the bar tweens to half width.
        var percent = 1 - deltaTime / (float)(Config.Game.Setting.FramePerSecond * 10);
        var from = ExtendBar.rect.width;
        var to = percent * ExtendBG.rect.width;
        // Each tween lasts one frame, so the bar follows the frame updates.
        var term = 1f / Config.Game.Setting.FramePerSecond;
        if (percent <= 0) {
            Extend.SetActive(false);
            ExtendNumber.gameObject.SetActive(false);

            if (!SuddenDeath.gameObject.activeSelf) {
                SuddenDeathEffect.SetActive(true);
            }
            SuddenDeath.SetActive(true);
            return;
        }

        StartCoroutine(UIAnimations.Ease(from, to, EasingFunction.Ease.Linear, term, v => { ExtendBar.sizeDelta = new Vector2(v, ExtendBar.sizeDelta.y); }));
    }

    /// <summary>
    /// Once per whole second of frames, it shows the last ten seconds' countdown. Example with
    /// GameLength 3600 at 60 fps: frame 3000 gives 600 / 60 - 1 = 9 and shows 9, while frame 3600
    /// gives -1 and hides the number. Integer division floors each value.
    /// </summary>
    private void HandleNumber(int frame) {
        if (frame % Config.Game.Setting.FramePerSecond != 0) return;

        var number = (Config.Game.Setting.GameLength - frame) / Config.Game.Setting.FramePerSecond - 1;
        if (number >= 10) return;
        if (number < 0) {
            ExtendNumber.gameObject.SetActive(false);
            return;
        }

        ExtendNumber.gameObject.SetActive(true);
        ExtendNumber.GetComponent<Text>().text = number.ToString();
        StartCoroutine(UIAnimations.Ease(3, 1, EasingFunction.Ease.EaseOutExpo, 0.5f, a => { ExtendNumber.localScale = new Vector3(a, a, a); }));
    }

    void StartClientBanpick() {
        InitBanpick();
    }

    #region Handler
    [SubscribePacket]
    public static void OnMatchStartPacket(MatchStartPacket packet) {
        // Strategies and the seed come from the server so both clients simulate the same set.
        Instance.BlueTeam.Strategy = packet.BlueStrategy;
        Instance.RedTeam.Strategy = packet.RedStrategy;
        Instance.Game.Rand = new RandomWrapper(packet.Seed);
        Instance.StartMatch();
    }
    [SubscribePacket]
    public static void OnTimePacket(MatchTimePacket packet) => Instance.MultiTime = packet.Time;

    [SubscribePacket]
    public static void OnStartBanpickPacket(MatchStartBanpickPacket packet) {
        // The server's athlete order replaces each team's list before InitBanpick reads the
        // first-team athletes from it.
        Instance.BlueTeam.Athletes = packet.BlueOrder.Select(id => Store.Global.Get<Athlete>(id)).ToList();
        Instance.RedTeam.Athletes = packet.RedOrder.Select(id => Store.Global.Get<Athlete>(id)).ToList();
        Instance.StartClientBanpick();
    }

    [SubscribePacket]
    public static void OnStartSelectPacket(MatchStartSelectPacket packet) {
        Instance.ResultPanel.gameObject.SetActive(false);
        Instance.InitSelect();
    }

    [SubscribePacket]
    public static void OnSetStrategyPacket(SetStrategyPacket packet) {
        // Applies the strategy to the team stored under the packet's index.
        Store.Global.Get<TeamInfo>(packet.Team).Strategy = packet.Strategy;
    }

    [SubscribePacket]
    public static void OnRequestSwapPacket(RequestAthleteSwapPacket packet) {
        // Forwards a swap request to the flow state of the team that sent it.
        MatchFlowHandler.Instance.GetStateByTeam(packet.PlayerIndex).RequestSwap(packet.PlayerIndex, packet.From, packet.To);
    }

    [SubscribePacket]
    public static void OnSwapPacket(OnAthleteSwapPacket packet) {
        // The side is chosen by team ID, and the swap is skipped if either athlete is not found on
        // that side.
        var team = packet.Team == Instance.BlueTeam.ID ? Instance.BlueAthletes : Instance.RedAthletes;
        var fromSlot = team.Find(slot => slot.GetInfo().ID == packet.From);
        var toSlot = team.Find(slot => slot.GetInfo().ID == packet.To);
        if (fromSlot == null || toSlot == null)
            return;
        Instance.View.RunSwap(fromSlot, toSlot);
    }

    [SubscribePacket]
    public static void OnRunBanpickPacket(RunBanpickPacket packet) {
        Instance.ResultPanel.gameObject.SetActive(false);
        // Set, and with it the side swap, already advanced in CloseMatch when the set ended, so it
        // is not advanced again here.
        Instance.Events.Clear();
        Instance.InitBanpick();
    }

    [SubscribePacket]
    public static void OnMatchGameEnd(MatchGameEndPacket packet) => Instance.ResultPanel.MultiProcess();

    [SubscribePacket]
    public static void OnSwapPacket(SwapAthletePacket packet) {
        // Swaps apply only while that team's flow state is in Select. They reorder the stored
        // athlete list, which later decides the lineup, and unknown IDs are ignored.
        if (MatchFlowHandler.Instance.GetStateByTeam(packet.PlayerIndex).Phase != MatchPhase.Select)
            return;
        var athletes = Store.Global.Get<TeamInfo>(packet.PlayerIndex).Athletes;
        var fromIdx = athletes.FindIndex(a => a.ID == packet.From);
        var toIdx = athletes.FindIndex(a => a.ID == packet.To);
        if (fromIdx < 0 || toIdx < 0)
            return;
        var copy = athletes[fromIdx];
        athletes[fromIdx] = athletes[toIdx];
        athletes[toIdx] = copy;
    }
    #endregion
}
