/*
 * Drives the day-by-day management screen. Start binds buttons and calls ReloadHouse, which resets
 * the UI, rebuilds the house for the facility level and refreshes labels; Update then shows queued
 * news while Main is on top of the focus stack. The Y button opens the next-day or award popup,
 * leading to NextDay or SkipAward. These set Ended, which hides the main UI until ReloadHouse runs
 * again or a scene loads. The Auto methods resolve all unplayed schedules up to today, advance the
 * day and reload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Samoyed;
using Samoyed.UI;
using Ver2;


/// <summary>
/// Lets inspector-wired events push a group onto the focus stack with the same flag the rest of the
/// screen uses.
/// </summary>
public class GroupPusher : MonoBehaviour
{
    public void Push(CanvasGroup group)
    {
        FocusStack.Push(group, true);
    }

    public void PushObject(GameObject obj)
    {
        // Looks up the CanvasGroup on the given object, so that object needs one.
        FocusStack.Push(obj.GetComponent<CanvasGroup>(), true);
    }
}

public class InGameManager : MonoBehaviour
{
    /// <summary>
    /// TodayType is masked to its low three bits before comparing, so 10 (binary 1010) counts as 2,
    /// the tournament type.
    /// </summary>
    const int DayTypeMask = 7;
    const int DayTypeTournament = 2;
    const int DayTypeAward = 3;

    public Config Config;
    public TeamLogoConfig LogoConfig;
    public List<GameObject> HeaderUIs;
    public CanvasGroup Main;
    public CanvasGroup Training;
    public GameObject FirstSelected;
    public InputHandler Input;

    public string MatchScene;
    public string SeasonResultScene;

    public I18nLabel RoundLabel;
    public I18nLabel NextLabel;

    public NewsPanel NewsPanel;
    public GameObject NextPanel;
    public CanvasGroup NextPopup;
    public CanvasGroup AwardPopup;
    public I18nLabel NextPopupLabel;
    public ProgressSchedule Progress;

    public AudioClip BGM;

    public List<GameObject> HousePrefab;

    public Image Fade;

    public NotificationHandler NotificationHandler;

    public GameObject WeeklyButton;

    public WeeklyPanel WeeklyPanel;

    public ConsoleInputField Chat;

    public RenderTexture Frame;

    public SkyGenerator Generator;
    public GamingHouse House;
    /// <summary>
    /// Index into HousePrefab derived from the facility's athlete limit; it is kept so Update
    /// rebuilds the house only when the index changes.
    /// </summary>
    int HouseLevel = 0;

    /// <summary>
    /// Set while the day is advancing or a scene is leaving; it blocks every bound button and makes
    /// Update hide the main UI.
    /// </summary>
    bool Ended = false;

    /// <summary>
    /// Makes NotificationHandler.Init run once per ReloadHouse, after the news queue is empty.
    /// </summary>
    bool InitNoti = false;

    void Awake()
    {
        // Main goes on the stack first so every check against FocusStack.Top can treat it as the
        // idle screen.
        FocusStack.Push(Main, false);
    }

    // Start is called before the first frame update
    void Start()
    {
        AudioHandler.PlayBGM(BGM);

        // Every binding is ignored while Ended is set or the chat field has focus; B closes only
        // on a gamepad, while ESC closes with any input.
        Input.BindButton(ButtonType.Y, _ => !Ended && !Chat.isFocused, OpenNextPopup);
        Input.BindButton(ButtonType.B, _ => !Ended && InputHandler.IsPad && !Chat.isFocused, Close);
        Input.BindButton(ButtonType.ESC, _ => !Ended && !Chat.isFocused, Close);
        Input.BindButton(ButtonType.X, _ => !Ended && WeeklyButton.activeSelf && !Chat.isFocused, OpenWeeklyPopup);

        ReloadHouse();
    }

    IEnumerator HandleCoachCam()
    {
        // Online sessions skip the house snapshot.
        if (NetworkHandler.Instance.State.IsInGame())
        {
            yield break;
        }

        yield return new WaitForSeconds(1);
        // Waiting to the end of the frame lets the render texture hold the fully drawn house
        // before it is read.
        yield return new WaitForEndOfFrame();

        // The day may have started advancing during the wait, and then no snapshot is stored.
        if (Ended)
        {
            yield break;
        }

        // PNG bytes of the current frame are saved on the slot 0 day record.
        Store.Global.Get<TodayData>(0).HousePicture = Frame.ToTexture2D().EncodeToPNG();
    }

    void OpenWeeklyPopup()
    {
        if (FocusStack.Top != Main)
        {
            return;
        }

        WeeklyPanel.Open();
    }

    void SetActivity()
    {
        int playerIndex = NetworkHandler.PlayerIndex;
        var today = Store.Global.Get<TodayData>(0);
        var schedule = Store.Global.QuerySingle<MatchSchedule>(
            s => (s.BlueTeam?.ID == playerIndex || s.RedTeam?.ID == playerIndex) && s.Date.Season == today.Time.Season && s.Date.Day == today.Time.Day
        );

        // The weekly button shows only when the player has no match today and either game-plus
        // data exists, the season is past the first, or the day is 10 or later.
        WeeklyButton.SetActive(schedule == null && (Store.Global.Get<GamePlusData>(0) != null || today.Time.Season > TodayData.FirstSeason || today.Time.Day >= 10));
    }

    void AutoRandomPlay()
    {
        // Passes Random, which sends every schedule through the first branch of AutoPlay.
        AutoPlay(GamePlayType.Random);
    }

    void AutoWinPlay()
    {
        AutoForcePlay(GamePlayType.Win);
    }

    void AutoLosePlay()
    {
        AutoForcePlay(GamePlayType.Lose);
    }

    void AutoRun()
    {
        if (FocusStack.Top != Main)
        {
            return;
        }

        // Any news awaiting confirmation must be handled first: the first one opens and nothing
        // else runs.
        var notis = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).NewsAll.Where(n => n.NeedConfirm).ToList();

        if (notis.Count > 0)
        {
            NewsPanel.Open(notis[0]);
            return;
        }

        var today = Store.Global.Get<TodayData>(0);
        var team = Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex);

        // Ended hides the main UI from Update until ReloadHouse clears it at the end.
        Ended = true;
        today.Time.Run = 1;

        // Takes every unplayed schedule of this season up to today, so earlier days left unplayed
        // are resolved too.
        foreach (var schedule in Store.Global.Query<MatchSchedule>(s => !s.IsPlaying && s.Date.Season == today.Time.Season && s.Date.Day <= today.Time.Day))
        {
            // Matches with no ID 0 team are simulated when in the team's competition and
            // randomized otherwise; an ID 0 side on blue gets Win and on red gets Lose.
            if (schedule.BlueTeam?.ID != 0 && schedule.RedTeam?.ID != 0)
            {
                if (schedule.Competition == team.Participating)
                {
                    GameRunner.RunAutoSchedule(schedule, true, GamePlayType.Simulation);
                }
                else
                {
                    GameRunner.RunAutoSchedule(schedule, false, GamePlayType.Random);
                }
            }
            else if (schedule.BlueTeam?.ID == 0)
            {
                GameRunner.RunAutoSchedule(schedule, true, GamePlayType.Win);
            }
            else if (schedule.RedTeam?.ID == 0)
            {
                GameRunner.RunAutoSchedule(schedule, true, GamePlayType.Lose);
            }
        }

        // Moves to the next day before the screen is rebuilt for it.
        TodayData.ToNext(new UnityRandom());
        ReloadHouse();
    }
    void ReloadHouse()
    {
        // Closes the progress panel when it is the top of the focus stack, as after a day's
        // progress has finished.
        if (FocusStack.Top == Progress.GetComponent<CanvasGroup>())
        {
            Progress.Close();
        }

        Ended = false;
        InitNoti = false;
        Main.gameObject.SetActive(true);
        foreach (var header in HeaderUIs)
        {
            header.SetActive(true);
        }
        NextPanel.SetActive(true);
        NextPopup.gameObject.SetActive(false);
        AwardPopup.gameObject.SetActive(false);


        Generator.Generate();

        if (InputHandler.IsPad)
        {
            InputHandler.Focused = FirstSelected;
        }
        int index = NetworkHandler.PlayerIndex;

        var today = Store.Global.Get<TodayData>(index);
        var schedule = Store.Global.QuerySingle<MatchSchedule>(
            s => (s.BlueTeam?.ID == 0 || s.RedTeam?.ID == 0) && s.Date.Season == today.Time.Season && s.Date.Day == today.Time.Day
        );

        // With no ID 0 match today, Run is set to 1; otherwise its value is left unchanged.
        if (schedule == null)
        {
            today.Time.Run = 1;
        }
        // Integer division maps the athlete limit to a prefab index: 6 or 7 gives 0 and 10 gives
        // 2; the limit must keep the index inside HousePrefab.
        HouseLevel = (today.Facility.AthleteLimit - 6) / 2;

        // The old house is destroyed before the new one is spawned so instances do not pile up
        // across reloads.
        if (this.House)
        {
            Destroy(this.House.gameObject);
        }
        this.House = Instantiate(HousePrefab[HouseLevel]).GetComponent<GamingHouse>();
        this.House.Fade = this.Fade;
        SetNextLabel();
        SetActivity();
        StartCoroutine(HandleCoachCam());
        // Called directly so labels, news and the house level apply in this same frame.
        Update();
    }

    void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// Resolves every unplayed schedule up to today with the ID 0 team's results forced to the
    /// given type, then advances the day. Matches outside the team's competition are randomized,
    /// and other matches in it use Stat.
    /// </summary>
    void AutoForcePlay(GamePlayType type)
    {
        if (FocusStack.Top != Main)
        {
            return;
        }
        var notis = Store.Global.Get<TodayData>(0).NewsAll.Where(n => n.NeedConfirm).ToList();

        if (notis.Count > 0)
        {
            NewsPanel.Open(notis[0]);
            return;
        }

        var today = Store.Global.Get<TodayData>(0);
        var team = Store.Global.Get<TeamInfo>(0);
        // Nothing runs once the team's competition has ended.
        if (team.Participating.IsEnd)
        {
            return;
        }
        Ended = true;
        today.Time.Run = 1;

        foreach (var schedule in Store.Global.Query<MatchSchedule>(s => !s.IsPlaying && s.Date.Season == today.Time.Season && s.Date.Day <= today.Time.Day))
        {
            using (new PerfCheck("run auto"))
            {
                if (schedule.Competition != team.Participating)
                {
                    GameRunner.RunAutoSchedule(schedule, false, GamePlayType.Random);
                    continue;
                }
                if (schedule.BlueTeam?.ID == 0)
                {
                    GameRunner.RunAutoSchedule(schedule, false, type);
                }
                else if (schedule.RedTeam?.ID == 0)
                {
                    // On the red side the forced type is flipped, so Win is passed as Lose and any
                    // other type as Win.
                    GameRunner.RunAutoSchedule(schedule, false, type == GamePlayType.Win ? GamePlayType.Lose : GamePlayType.Win);
                }
                else
                {
                    GameRunner.RunAutoSchedule(schedule, false, GamePlayType.Stat);
                }
            }
        }


        TodayData.ToNext(new UnityRandom());
        ReloadHouse();
    }

    /// <summary>
    /// Works like AutoRun, but it checks the slot 0 team and refuses once that team's competition
    /// has ended.
    /// </summary>
    void AutoPlay(GamePlayType type)
    {
        if (FocusStack.Top != Main)
        {
            return;
        }

        var notis = Store.Global.Get<TodayData>(0).NewsAll.Where(n => n.NeedConfirm).ToList();

        if (notis.Count > 0)
        {
            NewsPanel.Open(notis[0]);
            return;
        }

        var today = Store.Global.Get<TodayData>(0);
        var team = Store.Global.Get<TeamInfo>(0);
        if (team.Participating.IsEnd)
        {
            return;
        }


        Ended = true;
        today.Time.Run = 1;

        foreach (var schedule in Store.Global.Query<MatchSchedule>(s => !s.IsPlaying && s.Date.Season == today.Time.Season && s.Date.Day <= today.Time.Day))
        {
            if (type == GamePlayType.Random || !(schedule.BlueTeam?.ID == 0 && schedule.RedTeam?.ID == 0))
            {
                if (schedule.Competition == team.Participating)
                {
                    GameRunner.RunAutoSchedule(schedule, true, GamePlayType.Simulation);
                }
                else
                {
                    GameRunner.RunAutoSchedule(schedule, false, GamePlayType.Random);
                }
                continue;
            }

            if (schedule.BlueTeam?.ID == 0)
            {
                GameRunner.RunAutoSchedule(schedule, false, type);
            }
            else if (schedule.RedTeam?.ID == 0)
            {
                GameRunner.RunAutoSchedule(schedule, false, type == GamePlayType.Win ? GamePlayType.Lose : GamePlayType.Win);
            }
        }

        TodayData.ToNext(new UnityRandom());
        ReloadHouse();
    }
    /// <summary>
    /// Sets the navigation and round labels from today's state; it is called from ReloadHouse and
    /// every frame from Update.
    /// </summary>
    void SetNextLabel()
    {

        int index = NetworkHandler.PlayerIndex;
        var today = Store.Global.Get<TodayData>(index);

        int notiCount = Store.Global.Get<TodayData>(index).NewsAll.Count(n => n.NeedConfirm);
        // Unconfirmed news takes over both labels and leaves the popup label unchanged.
        if (notiCount > 0)
        {
            NextLabel.text = "in_game.navigate.remain";
            NextLabel.SetBuildParam(new Dictionary<string, string> { { "count", notiCount.ToString() } });
            RoundLabel.text = "menu.progress_require";
            return;
        }

        RoundLabel.gameObject.SetActive(true);

        // Types other than 2 and 3 fall through to the plain next-day labels.
        int todayType = today.TodayType & DayTypeMask;
        if (todayType == DayTypeTournament)
        {
            var schedule = Store.Global.QuerySingle<MatchSchedule>(
                s => (s.BlueTeam?.ID == index || s.RedTeam?.ID == index) && s.Date.Season == today.Time.Season && s.Date.Day == today.Time.Day
            );


            if (schedule == null)
            {
                NextLabel.text = "in_game.navigate.next_day";
                NextPopupLabel.text = "in_game.next_day";

                RoundLabel.text = "menu.progress_empty";
            }
            else
            {
                NextLabel.text = "in_game.navigate.next_match";
                NextPopupLabel.text = "in_game.next_match";

                // The opponent is whichever side is not the player; a null opponent shows the
                // localized unknown-team text.
                var opp = schedule.BlueTeam != null && schedule.BlueTeam.ID == index ? schedule.RedTeam : schedule.BlueTeam;

                RoundLabel.text = "in_game.navigate.round";
                RoundLabel.SetBuildParam(new Dictionary<string, string>
                {
                    { "match", schedule.MatchInfo },
                    { "team", opp?.Name ?? I18n.Info.Table.Get("match.unknown") }
                });
            }
        }
        else if (todayType == DayTypeAward)
        {
            NextLabel.text = "in_game.navigate.next_award";
            NextPopupLabel.text = "in_game.next_award";
            // The award label uses this season's number and the league name of the last result.
            RoundLabel.text = "menu.progress_award";
            RoundLabel.SetBuildParam(new Dictionary<string, string>
            {
                { "year", today.Time.Season.ToString() },
                { "league", today.LastResult.Competition.Info.Name }
            });

        }
        else
        {
            NextLabel.text = "in_game.navigate.next_day";
            NextPopupLabel.text = "in_game.next_day";

            RoundLabel.text = "menu.progress_empty";
        }
    }

    // Update is called once per frame
    void Update()
    {

        // While Ended is set, the main group and headers are hidden every frame and nothing else
        // updates.
        if (Ended)
        {
            Main.gameObject.SetActive(false);
            foreach (var header in HeaderUIs)
            {
                header.SetActive(false);
            }
            return;
        }

        SetNextLabel();

        var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);

        // One queued news item is shown per frame and only while Main is on top, so an open panel
        // holds the rest back.
        if (today.News.Count > 0 && FocusStack.Top == Main)
        {
            // A match report whose schedule no longer exists is dropped without being shown.
            if (today.News[0] is EventMatchReportNews report && Store.Global.Get<MatchSchedule>(report.scheduleID) == null)
            {
                // this news is not available
                today.RemoveNews();
            }
            else
            {
                NewsPanel.Open(today.News[0]);
                today.RemoveNews();
            }
        }

        // After the queue empties, notifications start once; ReloadHouse clears InitNoti.
        if (today.News.Count == 0 && FocusStack.Top == Main && !InitNoti)
        {
            NotificationHandler.Init();
            InitNoti = true;
        }

        // This is the same level formula as ReloadHouse, so a facility change during the day swaps
        // the house prefab at once.
        int level = (today.Facility.AthleteLimit - 6) / 2;

        if (level != HouseLevel)
        {
            HouseLevel = level;
            Destroy(this.House.gameObject);
            this.House = Instantiate(HousePrefab[HouseLevel]).GetComponent<GamingHouse>();
            this.House.Fade = this.Fade;
        }
    }

    /// <summary>
    /// Backs out one step: on Main it pops every object tagged SubMenu, on Training it does
    /// nothing, a popup closes itself, and any other group is popped, with the flag false only when
    /// it has ActiveWhenPop.
    /// </summary>
    public void Close()
    {
        var top = FocusStack.Top;
        if (top == Main)
        {
            foreach (var obj in GameObject.FindGameObjectsWithTag("SubMenu"))
            {
                obj.GetComponent<SubMenu>().Pop(true);
            }
            return;
        }
        else if (top == Training)
        {
            return;
        }

        var popup = top.GetComponent<PopupWindow>();
        if (popup)
        {
            popup.Close();
        }
        else
        {
            FocusStack.Pop(!top.GetComponent<ActiveWhenPop>());
        }
    }

    public void OpenNextPopup()
    {
        if (FocusStack.Top != Main)
        {
            return;
        }
        var notis = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).NewsAll.Where(n => n.NeedConfirm).ToList();

        if (notis.Count > 0)
        {
            NewsPanel.Open(notis[0]);
            return;
        }

        int todayType = Store.Global.Get<TodayData>(0).TodayType & DayTypeMask;
        // Only offline award days get the award popup. Every other day uses the next popup.
        bool openAward = !NetworkHandler.Instance.State.IsInGame() && todayType == DayTypeAward;

        if (openAward)
        {
            FocusStack.Push(AwardPopup, true);
        }
        else
        {
            FocusStack.Push(NextPopup, true);
        }
    }

    public void NextDay()
    {
        // Ended keeps repeated input from running the transition twice.
        if (Ended)
        {
            return;
        }
        Ended = true;
        NextPopup.gameObject.SetActive(false);

        NextPanel.SetActive(false);
        FocusStack.Pop(false);
        // Online, the server is told this scene is done; offline, the day is run locally.
        if (NetworkHandler.Instance.State.IsInGame())
        {
            NetworkHandler.Instance.SendToServer<EndLeagueScenePacket>(new EndLeagueScenePacket { State = MultiLeagueState.Manage });
        }
        else
        {
            RunNextDay();
        }
    }

    public void RunNextDay()
    {
        StartCoroutine(RunNextDayRoutine());
    }

    public void SkipAward()
    {
        if (Ended)
        {
            return;
        }
        Ended = true;
        AwardPopup.gameObject.SetActive(false);

        NextPanel.SetActive(false);
        FocusStack.Pop(false);
        StartCoroutine(SkipAwardRoutine());
    }

    IEnumerator SkipAwardRoutine()
    {
        var today = Store.Global.Get<TodayData>(0);

        var schedule = Store.Global.Query<MatchSchedule>(
            s => s.Date.Season == today.Time.Season && s.Date.Day == today.Time.Day
        );

        // Run is set to 1 and the progress bar is driven straight to full before the house
        // reloads.
        today.Time.Run = 1;
        yield return RunProgress(() => 1);

        ReloadHouse();
    }

    /// <summary>
    /// Chooses today's transition by the masked type. A tournament day either plays the ID 0 match
    /// in the match scene or simulates the other matches behind a progress bar. An award day goes
    /// to the season result scene, and any other day just runs a full progress bar.
    /// </summary>
    IEnumerator RunNextDayRoutine()
    {
        var today = Store.Global.Get<TodayData>(0);

        int todayType = today.TodayType & DayTypeMask;
        if (todayType == DayTypeTournament)
        {
            var schedule = Store.Global.QuerySingle<MatchSchedule>(
                s => (s.BlueTeam?.ID == 0 || s.RedTeam?.ID == 0) && s.Date.Season == today.Time.Season && s.Date.Day == today.Time.Day
            );

            if (schedule == null)
            {
                var nexts = Store.Global.Query<MatchSchedule>(
                    s => s.Date.Season == today.Time.Season && s.Date.Day == today.Time.Day
                );

                today.Time.Run = 1;
                // Progress is the mean over today's schedules, so values of 1, 0.5 and 0 give 0.5.
                yield return RunProgress(() => nexts.Sum(n => n.Progress) / nexts.Count);

                ReloadHouse();
            }
            else
            {
                House.MoveToStadium(() =>
                {
                    LoadScene(MatchScene);
                });
            }
        }
        else if (todayType == DayTypeAward)
        {
            House.MoveToStadium(() =>
            {
                // The day is advanced before the season result scene loads.
                TodayData.ToNext(new UnityRandom());
                LoadScene(SeasonResultScene);
            });
            // to global result
        }
        else
        {
            // in-house
            yield return RunProgress(() => 1);
            ReloadHouse();
        }

        yield break;
    }

    IEnumerator RunProgress(System.Func<float> prog)
    {
        // Opens the progress panel and yields its routine for the current season and day, passing
        // prog along.
        Progress.Open();
        var today = Store.Global.Get<TodayData>(0);

        yield return Progress.RunRoutine(prog, new SeasonTime(today.Time.Season, today.Time.Day));
    }
}
