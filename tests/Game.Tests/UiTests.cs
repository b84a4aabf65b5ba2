using System.Collections.Generic;
using System.IO;
using System.Linq;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Runs alone with the other tests that share the engine.
/// </summary>
[Collection("Engine")]
public class UiTests
{
    // A window bound as the game's popups bind their buttons: only while its group is on top.
    class Window : MonoBehaviour
    {
        public readonly List<ButtonType> Got = new List<ButtonType>();

        /// <summary>
        /// The predicate lets this binding answer only while the window's own group is the top of
        /// the FocusStack.
        /// </summary>
        public void Bind(InputHandler input) => input.BindButton(ButtonType.B, h => FocusStack.Top == GetComponent<CanvasGroup>(), OnB);
        void OnB() => Got.Add(ButtonType.B);
    }

    public UiTests()
    {
        EngineLoop.Reset();
        // Each test gets its own folder for saves and prefs.
        Application.SetPersistentDataPath(System.IO.Directory.CreateTempSubdirectory("ui").FullName);
    }

    static InputHandler MakeInput()
    {
        // The tag is how FindWithTag("InputHandler") finds this object.
        var go = new GameObject("Input") { tag = "InputHandler" };
        go.AddComponent<PlayerInput>();
        return go.AddComponent<InputHandler>();
    }

    /// <summary>
    /// Child 0 is always the group's single Button; the tests reach it through GetChild(0).
    /// </summary>
    static T MakeGroup<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<CanvasGroup>();
        go.AddComponent<UIElement>();
        new GameObject(name + "Button").transform.SetParent(go.transform);
        go.transform.GetChild(0).gameObject.AddComponent<Button>();
        return go.AddComponent<T>();
    }

    static void Press(InputHandler input, string button)
    {
        // Down, then up, makes one press.
        input.GetComponent<PlayerInput>().SendAction(button, true);
        input.GetComponent<PlayerInput>().SendAction(button, false);
    }

    [Fact]
    public void FocusStackAndInputRouteAButtonToTheTopOnly()
    {
        var input = MakeInput();
        var main = MakeGroup<Window>("Main");
        var popup = MakeGroup<Window>("Popup");
        popup.gameObject.SetActive(false);
        main.Bind(input);
        popup.Bind(input);
        // A lambda over a local is no component's method: it is skipped, the others still answer.
        input.BindButton(ButtonType.B, h => true, () => main.Got.Add(ButtonType.A));
        FocusStack.Push(main.GetComponent<CanvasGroup>());
        // A push without the flag sets no Context.
        Assert.Null(FocusStack.Context);

        FocusStack.Push(popup.GetComponent<CanvasGroup>(), true);
        Assert.Same(popup.GetComponent<CanvasGroup>(), FocusStack.Context);
        // A group pushed as Context leaves the group below it non-interactable.
        Assert.False(main.GetComponent<CanvasGroup>().interactable);
        Press(input, "B");
        Assert.Equal(new[] { ButtonType.B }, popup.Got);
        Assert.Empty(main.Got);

        FocusStack.Pop();
        // Pop deactivates the popped group and gives the group below back its interactable state.
        Assert.False(popup.gameObject.activeSelf);
        Assert.True(main.GetComponent<CanvasGroup>().interactable);
        Press(input, "B");
        // X has no binding here, so only the B press reaches main.
        Press(input, "X");
        // The popup is inactive now and keeps its one B from before.
        Assert.Single(popup.Got);
        Assert.Equal(new[] { ButtonType.B }, main.Got);

        // A group of an unloaded scene drops out: the one below takes the top again.
        FocusStack.Push(popup.GetComponent<CanvasGroup>(), true);
        // Destroying the object removes its group from the stack.
        Object.DestroyImmediate(popup.gameObject);
        Assert.Same(main.GetComponent<CanvasGroup>(), FocusStack.Top);
    }

    [Fact]
    public void PopupOpensAndClosesGivingTheFocusBack()
    {
        var input = MakeInput();
        new Gamepad().MakeCurrent();
        input.GetComponent<PlayerInput>().SwitchCurrentControlScheme("Gamepad");
        var main = MakeGroup<Window>("Main");
        var popup = MakeGroup<Ver2.PopupWindow>("Popup");
        popup.gameObject.SetActive(false);
        FocusStack.Push(main.GetComponent<CanvasGroup>());
        var button = main.transform.GetChild(0).gameObject;
        // Focus is set by hand on main's button, so that Close can be seen putting it back.
        InputHandler.Focused = button;

        popup.Open();
        Assert.True(popup.gameObject.activeSelf);
        Assert.Same(popup.GetComponent<CanvasGroup>(), FocusStack.Top);
        // Open moves the focus to the popup's own button and locks the buttons below.
        Assert.Same(popup.transform.GetChild(0).gameObject, InputHandler.Focused);
        Assert.False(button.GetComponent<Button>().IsInteractable());

        popup.Close();
        Assert.False(popup.gameObject.activeSelf);
        Assert.Same(main.GetComponent<CanvasGroup>(), FocusStack.Top);
        Assert.Same(button, InputHandler.Focused);
        Assert.True(button.GetComponent<Button>().IsInteractable());
    }

    // The title's new career form filled and started; returns the saved store.
    static Store Create(string team, string coach, params string[] choices)
    {
        // The quotes keep a name with a space, such as "Night Owls", as one argument.
        PlayerHost.Execute($"NewGamePanel.TeamName.set_text \"{team}\"");
        PlayerHost.Execute($"NewGamePanel.CoachName.set_text \"{coach}\"");
        foreach (var line in choices) PlayerHost.Execute(line);
        PlayerHost.Execute("NewGamePanel.Create");
        // Gives the scene change and the save time to run.
        PlayerHost.Execute("wait 5");
        var slot = FileHandler.GetPrefsString("RecentPlaying");
        // An empty RecentPlaying means nothing was saved; the result is then null.
        return slot == "" ? null : new Store(Store.Read(slot), null);
    }

    [Fact]
    public void Job2NewCareerFromTheTitleIsBuiltSavedAndLoaded()
    {
        var errors = PlayerTests.Boot();
        PlayerHost.Load("TitleScene");
        var title = PlayerHost.Find<TitleHandler>();
        PlayerHost.Execute("NewGamePanel.OpenNew");
        Assert.Same(PlayerHost.Find<NewGamePanel>().GetComponent<CanvasGroup>(), FocusStack.Top);
        PlayerHost.Execute("press ESC");
        Assert.Same(title.Buttons, FocusStack.Top);

        PlayerHost.Execute("NewGamePanel.OpenNew");
        // Both names are needed: without the coach's, nothing starts.
        Assert.Null(Create("Night Owls", ""));
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
        var saved = Create("Night Owls", "Kim", "NewGamePanel.Select 3", "NewGamePanel.SelectHair 2");

        Assert.Equal("InGameScene", SceneManager.GetActiveScene().name);
        // Read back from the saved slot, not from Store.Global.
        Assert.Equal(("Night Owls", 3, "Kim", 2), (saved.Get<TeamInfo>(0).NameKey, saved.Get<TeamInfo>(0).Symbol, saved.Get<TodayData>(0).CoachName, saved.Get<TodayData>(0).CoachHair));
        var data = Store.Global;
        var team = data.Get<TeamInfo>(0);
        Assert.Equal(("Night Owls", 3, true), (team.Name, team.Symbol, team.UseKey));
        Assert.Equal(PlayerHost.Config.StartMember.Count, team.Athletes.Count);
        Assert.All(team.Athletes, a => Assert.Same(a, data.Get<Athlete>(a.ID)));
        var today = data.Get<TodayData>(0);
        // A plain career has 2 players and no tutorial flag; the New Game+ case below expects 3
        // and true.
        Assert.Equal(("Kim", 2, 2, false), (today.CoachName, today.CoachHair, today.PlayerCount, today.IsPlayTutorial));
        Assert.True(data.Count<TeamInfo>() > 10);
        Assert.NotEmpty(data.GetAll<LeagueInfo>());
        Assert.Contains(data.GetAll<Competition>(), c => c.Teams.Contains(team));
        Assert.Equal(PlayerHost.Config.Game.Champions.Count, data.Get<PatchOrderData>(0).Order.Count);
        // Only a New Game+ career gets GamePlusData.
        Assert.Null(data.Get<GamePlusData>(0));
        Assert.Contains("Kim takes over Night Owls", PlayerHost.Execute("show"));
        Assert.Empty(errors);
    }

    [Fact]
    public void Job3NewGamePlusOptionsReachTheCareer()
    {
        var errors = PlayerTests.Boot();
        // One byte under a slot name is enough to count as a save, which shows the New Game+
        // button.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "slot_1.tfm"), new byte[1]);
        PlayerHost.Load("TitleScene");
        Assert.True(PlayerHost.Find<NewGamePlusButton>().gameObject.activeSelf);
        PlayerHost.Execute("NewGamePlusPanel.Open");
        var apply = PlayerHost.Find<NewGamePlusApplyRound>();
        // The apply-round choice stays hidden until the selections below are made.
        Assert.False(apply.gameObject.activeSelf);
        foreach (var line in new[] { "PlayerCount.Select 1", "Champion.Select 3", "Term.Select 2", "Intensity.Select 2", "Difficulty.Select 1", "Banpick.Select 2", "Fearless.Select 2", "ApplyRound.Select 1" })
            PlayerHost.Execute("NewGamePlus" + line);
        Assert.True(apply.gameObject.activeSelf);
        // Y confirms the options and hands the focus to the new game form.
        PlayerHost.Execute("press Y");
        Assert.Same(PlayerHost.Find<NewGamePanel>().GetComponent<CanvasGroup>(), FocusStack.Top);
        // A custom logo (a negative symbol counts from the coach's last one).
        var logos = CommonStore.Data.CustomLogos;
        var logo = new CustomLogoData(new Texture2D(2, 2).EncodeToPNG());
        logos.AddRange(new[] { logo, new CustomLogoData(new Texture2D(3, 3).EncodeToPNG()) });
        Store data;
        try
        {
            data = Create("Plus", "Lee", "NewGamePanel.Select -2");
        }
        finally
        {
            // Takes the two logos off again, so CommonStore stays as other tests expect.
            logos.RemoveRange(logos.Count - 2, 2);
        }
        Assert.Equal(-2, data.Get<TeamInfo>(0).Symbol);
        Assert.Equal(logo.RawData, data.Get<TeamInfo>(0).CustomLogo.RawData);
        data = Store.Global;

        var plus = data.Get<GamePlusData>(0);
        // Each Select index maps to a value: PlayerCount 1 gives 3 players, Banpick 2 gives 20 and
        // ApplyRound 1 gives round 2.
        Assert.Equal((GameDifficulty.Hard, 3, PatchTerm.Often, PatchIntensity.Strong, ChampionPatchType.Total, 20),
            (plus.Difficulty, plus.PlayerCount, plus.Term, plus.Intensity, plus.Champion, plus.BanpickTime));
        var mode = data.Get<BanpickModeData>(0);
        Assert.Equal((FearlessMode.Hard, 2), (mode.Mode, mode.ApplyRound));
        var today = data.Get<TodayData>(0);
        // In New Game+ the tutorial flag is set, unlike the plain career's false.
        Assert.Equal((3, 1, true), (today.PlayerCount, today.BanpickRule, today.IsPlayTutorial));
        Assert.All(data.Get<PatchOrderData>(0).Order, p => Assert.Equal(0, p));
        // The first patch follows from the ban/pick mode's start for 3 players.
        Assert.Equal(mode.StartPatch(3), today.Patch);
        Assert.Empty(errors);
    }

    [Fact]
    public void Job10ViewsShowTheAthleteTheDialogueTheLanguageAndTheVolume()
    {
        // The system language (German at the first start) picks the language table.
        var errors = PlayerTests.Boot();
        var data = Application.streamingAssetsPath;
        var de = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(data, "i18n", "en.json")));
        // Only this key differs from English, so seeing it proves that de.json was picked.
        de["in_game"]["navigate"]["next_day"] = "Nächster Tag";
        var dir = PlayerTests.TempDir();
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "i18n")).FullName, "de.json"), de.ToString());
        // The path is global; the finally restores it, along with SYSTEM_LANGUAGE, for other
        // tests.
        Application.SetStreamingAssetsPath(dir);
        System.Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "German");
        try
        {
            PlayerHost.Load("TitleScene");
            Views();
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", null);
            Application.SetStreamingAssetsPath(data);
        }
        Assert.Empty(errors);
    }

    static void Views()
    {
        PlayerHost.Execute("NewGamePanel.OpenNew");
        Create("Owls", "Kim");
        var today = Store.Global.Get<TodayData>(0);
        // Closes news until none is left and the hub's Main group is on top again.
        while (today.News.Count > 0 || FocusStack.Top != PlayerHost.Find<InGameManager>().Main)
            PlayerHost.Execute("NewsPanel.Close");
        Assert.Contains("Nächster Tag", PlayerHost.Execute("show"));

        // A team's roster and gold; ESC gives the hub back.
        var team = Store.Global.Get<TeamInfo>(0);
        PlayerHost.Execute("AthleteInfoPopup.Open 0");
        var shown = PlayerHost.Execute("show");
        Assert.All(team.Athletes, a => Assert.Contains(I18n.Info.Table.Get(a.Name), shown));
        Assert.Contains($"{today.Gold}", shown);
        PlayerHost.Execute("press ESC");
        Assert.Same(PlayerHost.Find<InGameManager>().Main, FocusStack.Top);

        // An athlete's stats and champion ranks, from the sets the team played.
        var schedule = Store.Global.Query<MatchSchedule>(m => m.Competition == team.Participating && (m.BlueTeam == team || m.RedTeam == team)).First();
        GameRunner.RunAutoSchedule(schedule, true, GamePlayType.Simulation);
        // Picks an athlete who played at least one champion, so the rank list is not empty.
        var athlete = team.Athletes.First(a => GameStat.GetChampionRanks(PlayerHost.Config.Game, a).Count > 0);
        PlayerHost.Execute($"AthleteStatPanel.Init {athlete.ID}");
        var panel = PlayerHost.Find<AthleteStatPanel>();
        Assert.Equal($"{athlete.Attack}", panel.Attack.text);
        var ranks = GameStat.GetChampionRanks(PlayerHost.Config.Game, athlete);
        Assert.Equal(ranks.Select(r => $"{r.PickCount}"), panel.ChampionRank.List.Select(o => o.GetComponent<ChampStatSlot>().Pick.text));
        PlayerHost.Execute("AthleteStatPanel.Close");

        // An interview plays as a dialogue; its choices answer it (type 1 athletes cheer up).
        var interview = new InterviewNews(today.Time, "win_streak", 0, new List<int> { 1, 3, 2, 4 });
        // Conditions before the answer; type 1 athletes gain 10, capped at 50, e.g. 45 → 50.
        var bold = team.Athletes.Where(a => a.InterviewType == 1).ToDictionary(a => a, a => a.Condition);
        today.AddNews(interview);
        PlayerHost.Execute("wait 2");
        Assert.True(Chat.IsPlaying);
        var viewer = PlayerHost.Find<ChatViewer>();
        // Presses A until the choices show; the bound of 10 keeps a stuck dialogue from hanging
        // the test.
        for (int i = 0; i < 10 && !viewer.SmallChoiceBase.activeSelf; i++) PlayerHost.Execute("press A");
        Assert.Equal(I18n.Info.Table.Get("news.interview.answer[2]"), viewer.SmallChoices[1].transform.Find("Text").GetComponent<Text>().text);
        PlayerHost.Execute("ChatViewer.Choice 0");
        Assert.True(interview.IsComplete);
        Assert.False(Chat.IsPlaying);
        Assert.All(bold, p => Assert.Equal(System.Math.Min(50, p.Value + 10), p.Key.Condition));
        Assert.Same(PlayerHost.Find<InGameManager>().Main, FocusStack.Top);
        // A dialogue closed at once: the next one types at its own pace, a letter in two frames.
        Chat.View(new MessageInfo { Messages = new[] { "Hello" }, Choices = new ChoiceInfo[0] });
        Chat.Skip(); Chat.Skip();
        Chat.View(new MessageInfo { Messages = new[] { "Goodbye" }, Choices = new ChoiceInfo[0] });
        PlayerHost.Execute("wait 4");
        Assert.Equal("Goo", Chat.PlayingMessage);
        Chat.Skip(); Chat.Skip();

        // The music's volume follows its pref.
        FileHandler.SetPrefsFloat("BGM", 30, true);
        PlayerHost.Execute("wait 1");
        Assert.Equal(0.3f, GameObject.Find("BGM").GetComponent<AudioSource>().volume, 3);

        // The team strategy in the match: as many kinds as the facility allows; X resets them.
        while (Store.Global.QuerySingle<MatchSchedule>(m => m.Competition != null && (m.BlueTeam == team || m.RedTeam == team) && m.Date.Season == today.Time.Season && m.Date.Day == today.Time.Day) == null)
            TodayData.ToNext(Store.Global.Rand);
        PlayerHost.Load("MatchScene");
        PlayerHost.Execute("MatchHandler.OpenStrategy");
        Assert.Same(PlayerHost.Find<StrategyPanel>().GetComponent<CanvasGroup>(), FocusStack.Top);
        PlayerHost.Execute("StrategyPanel.SetTiming 1");
        // The combo is not taken, and the panel shows 1 kind used against the facility's limit.
        PlayerHost.Execute("StrategyPanel.SetCombo 1");
        Assert.Equal((StrategyUltTiming)1, team.Strategy.Timing);
        Assert.Equal(StrategyUltCombo.None, team.Strategy.Combo);
        Assert.Contains($"(1/{today.Facility.MaxStrategy})", PlayerHost.Execute("show"));
        // X clears the strategy kinds already set.
        PlayerHost.Execute("press X");
        Assert.Equal(StrategyUltTiming.None, team.Strategy.Timing);
    }

    [Fact]
    public void NewsAnswersAndWeeklyActivitiesActOnTheTeam()
    {
        var errors = PlayerTests.Boot();
        PlayerHost.Load("TitleScene");
        PlayerHost.Execute("NewGamePanel.OpenNew");
        Create("Owls", "Kim");
        var today = Store.Global.Get<TodayData>(0);
        var team = Store.Global.Get<TeamInfo>(0);
        var main = PlayerHost.Find<InGameManager>().Main;
        while (today.News.Count > 0 || FocusStack.Top != main) PlayerHost.Execute("NewsPanel.Close");

        // A roster call answered "the strongest": they alone are the first team; a contract
        // answered "the first team only" keeps and pays them and releases the rest.
        var strongest = team.Athletes.OrderByDescending(a => a.StatSum).Take(2).ToList();
        today.AddNews(new RosterNews(today.Time, "league.amateur", today.Time.Season, 2, 3, "pre", team.Athletes));
        PlayerHost.Execute("wait 2");
        PlayerHost.Execute("NewsPanel.Answer 1");
        Assert.Equal(strongest.ToHashSet(), team.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).ToHashSet());
        var contract = new ContractNews(today.Time);
        today.AddNews(contract);
        // Fixes the gold, so the cost can be checked exactly.
        today.Gold = 5000;
        // Summed before the answer, while all the athletes are still on the team.
        int cost = strongest.Sum(a => a.NextSalary);
        PlayerHost.Execute("wait 2");
        PlayerHost.Execute("NewsPanel.Answer 1");
        Assert.True(contract.IsComplete);
        Assert.Equal(strongest.ToHashSet(), team.Athletes.ToHashSet());
        Assert.Equal(5000 - cost, today.Gold);
        Assert.Same(main, FocusStack.Top);

        // Special training with less gold than it costs is refused: no gold spent, no activity.
        today.Gold = Store.Global.Config.SpecialTraining.StatCost - 1;
        PlayerHost.Execute("WeeklyPanel.Open");
        PlayerHost.Execute("WeeklyPanel.OpenSpecial");
        PlayerHost.Execute("SpecialAthleteSelect.Choose 1");
        Assert.Equal(Store.Global.Config.SpecialTraining.StatCost - 1, today.Gold);

        // Mental care lifts the chosen athlete's condition a step and spends the day's activity;
        // with none left, the weekly panel warns instead of opening an activity.
        Assert.Equal(1, today.RemainActivity);
        var athlete = team.Athletes[1];
        // -20 becomes 0, one step; this spends the single activity left.
        athlete.Condition = -20;
        PlayerHost.Execute("WeeklyPanel.Open");
        PlayerHost.Execute("WeeklyPanel.OpenMental");
        PlayerHost.Execute("MentalAthleteSelect.Choose 1");
        Assert.Equal((0, 0), (athlete.Condition, today.RemainActivity));
        Assert.Same(main, FocusStack.Top);
        PlayerHost.Execute("WeeklyPanel.Open");
        PlayerHost.Execute("WeeklyPanel.OpenStreaming");
        // With no activity left, the warning modal opens and streaming does not.
        Assert.True(PlayerHost.Find<WeeklyPanel>().Modal.gameObject.activeSelf);
        Assert.False(PlayerHost.Find<WeeklyPanel>().Streaming.gameObject.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void TutorialPageHoldsItsStepOnceAndNotForAPlayedCareer()
    {
        PlayerTests.Boot();
        // A store with one day and no scene, enough for the tutorial's checks.
        Store.Global = new Store(PlayerHost.Config, "", new RandomWrapper(1), false);
        Store.Global.Add(new TodayData(0, Store.Global.Rand));
        var tutorial = new GameObject("Tutorial").AddComponent<TutorialHandler>();
        tutorial.SelectPage = MakeGroup<UIElement>("SelectPage").gameObject;
        tutorial.GamePage = MakeGroup<UIElement>("GamePage").gameObject;
        tutorial.SelectPage.SetActive(false);
        int steps = 0;
        // The step is held: the callback waits for Close, and the page becomes the Context.
        tutorial.Select(() => steps++);
        Assert.Equal((0, true), (steps, tutorial.SelectPage.activeSelf));
        Assert.Same(tutorial.SelectPage.GetComponent<CanvasGroup>(), FocusStack.Context);
        tutorial.Close();
        Assert.Equal((1, false), (steps, tutorial.SelectPage.activeSelf));
        // The second Select runs at once (steps 2), and Game runs at once for a played career (3),
        // pushing nothing.
        tutorial.Select(() => steps++);
        Store.Global.Get<TodayData>(0).IsPlayTutorial = true;
        tutorial.Game(() => steps++);
        Assert.Equal(3, steps);
        Assert.Null(FocusStack.Context);
    }
}
