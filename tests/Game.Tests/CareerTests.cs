using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The career: a season's fixtures, results, ranks, playoff and the next season through TodayData,
// the events the achievements wait for, and the jobs: quick start (5), the day (6), achievements (9).
[Collection("Engine")]
public class CareerTests
{
    readonly System.Random random = new System.Random(7);

    // Job 5: the quick start (TestScene) through the player, with a fresh save folder.
    static TodayData QuickStart()
    {
        EngineLoop.Reset();
        Application.SetPersistentDataPath(PlayerTests.TempDir());
        SDK.Instance = null;
        Steamworks.SteamClient.Shutdown();
        PlayerHost.Boot();
        PlayerHost.Load("TestScene");
        EngineLoop.Run(2);
        return Store.Global.Get<TodayData>(0);
    }

    static List<MatchSchedule> Fixtures(Func<MatchSchedule, bool> pred) => Store.Global.Query<MatchSchedule>(s => pred(s));

    // Plays a fixture as a simulation would report it: sets of kills, each athlete's numbers, then
    // the result. sets: whether the blue team takes each set (at random past the list); frame: the
    // sets' length.
    void Play(MatchSchedule s, bool[] sets = null, int frame = 100)
    {
        int blue = 0, red = 0, blueKill = 0, redKill = 0;
        var config = Store.Global.Config.Game;
        var champions = config.GetChampionsByPatch(Store.Global.Get<TodayData>(0).Patch);
        while (blue < s.NeedWin && red < s.NeedWin)
        {
            var game = new Game(s.PlayerCount, blue + red + 1, s.NeedWin, config, s.BlueTeam, s.RedTeam, new RandomWrapper(1), false);
            int i = 0;
            foreach (var (team, side) in new[] { (s.BlueTeam, TeamType.Blue), (s.RedTeam, TeamType.Red) })
            {
                foreach (var a in team.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).Take(s.PlayerCount))
                {
                    game.AddChampion(champions[i++].Name, side, a);
                }
            }
            bool blueWin = sets != null && blue + red < sets.Length ? sets[blue + red] : random.Next(2) == 0;
            game.BlueScore = blueWin ? 6 : 3;
            game.RedScore = blueWin ? 3 : 6;
            game.Frame = frame;
            game.IsEnd = true;
            game.Winner = blueWin ? TeamType.Blue : TeamType.Red;
            foreach (var c in game.Champions)
            {
                c.Stat.Kill = random.Next(5);
                s.ApplyPlayerResult(game, c.Stat, c.Athlete.Athlete);
            }
            game.SaveStat(s, game.Winner, game.BlueScore, game.RedScore, game.Champions.Select(c => new AthleteMatchStat { AthleteID = c.Athlete.Athlete.ID, Stat = c.Stat }).ToList());
            if (blueWin) blue++; else red++;
            blueKill += game.BlueScore;
            redKill += game.RedScore;
        }
        s.ApplyMatchResult(blue, red, blueKill, redKill);
    }

    // Team 0's sets of a fixture as the blue team's.
    static bool[] For0(MatchSchedule s, params bool[] wins) => wins.Select(w => w == (s.BlueTeam.ID == 0)).ToArray();

    // Moves the career on a day as the hub does: news answered (first choice), today's and earlier
    // fixtures played, then TodayData.ToNext.
    void NextDay(TodayData today)
    {
        foreach (var news in today.NewsAll.Where(n => n.NeedConfirm).ToList())
        {
            var panel = PlayerHost.Find<InGameManager>().NewsPanel;
            panel.Open(news);
            panel.Answer(0);
        }
        foreach (var s in Fixtures(s => !s.IsPlaying && s.Date.Season == today.Time.Season && s.Date.Day <= today.Time.Day && s.BlueTeam != null))
        {
            Play(s);
        }
        TodayData.ToNext(new RandomWrapper(random.Next()));
    }

    [Fact]
    public void QuickStartMakesASaveWithTheLeagueScheduled()
    {
        var today = QuickStart();
        Assert.Equal("InGameScene", SceneManager.GetActiveScene().name);
        var slot = PlayerPrefs.GetString("RecentPlaying");
        Assert.StartsWith("slot_", slot);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, slot)));
        Assert.Equal((2022, 1), (today.Time.Season, today.Time.Day));

        // The quick start's level is Amateur; its league of ten is the only one with fixtures.
        var league = (League)Store.Global.Get<TeamInfo>(0).Participating;
        Assert.Equal(1, league.Info.Level);
        Assert.Equal(10, league.Teams.Count);
        var fixtures = Fixtures(s => s.Competition != null);
        Assert.All(fixtures, s => Assert.Same(league, s.Competition));
        // A double round robin: every pair meets twice, once on each side; one fixture a team a
        // day, on the calendar's match days (7..15, 22..30).
        Assert.Equal(90, fixtures.Count);
        foreach (var pair in fixtures.GroupBy(s => (Math.Min(s.BlueTeam.ID, s.RedTeam.ID), Math.Max(s.BlueTeam.ID, s.RedTeam.ID))))
        {
            Assert.Equal(2, pair.Count());
            Assert.NotEqual(pair.First().BlueTeam, pair.Last().BlueTeam);
        }
        foreach (var day in fixtures.GroupBy(s => s.Date.Day))
        {
            Assert.Equal(2, today.Days[day.Key] & 7);
            Assert.Equal(10, day.SelectMany(s => new[] { s.BlueTeam, s.RedTeam }).Distinct().Count());
        }
        Assert.Equal(18, fixtures.Select(s => s.Date.Day).Distinct().Count());
        Assert.Equal("Round 1 vs " + fixtures[0].RedTeam.Name, I18n.Info.Table.Get("in_game.navigate.round",
            new Dictionary<string, string> { { "match", fixtures[0].MatchInfo }, { "team", fixtures[0].RedTeam.Name } }));

        // Another level and team: the Pro league's strongest team plays 4v4 from the start.
        var starter = new GameObject("Starter").AddComponent<TestStarter>();
        (starter.Config, starter.Level, starter.TeamPower, starter.Gold) = (PlayerHost.Config, LeagueLevel.Pro, TeamPower.Top, 900);
        EngineLoop.Run(3);
        Assert.NotEqual(slot, PlayerPrefs.GetString("RecentPlaying"));
        var pro = Store.Global.Get<TeamInfo>(0);
        Assert.Equal((4, 4, 900, I18n.Info.Table.Get("team.t33")), (pro.Participating.Info.Level, Store.Global.Get<TodayData>(0).PlayerCount, Store.Global.Get<TodayData>(0).Gold, pro.Name));
        Assert.All(Fixtures(s => s.Competition != null), s => Assert.Equal(4, s.PlayerCount));
    }

    [Fact]
    public void ASeasonEndsInPlayoffsThenPromotionAndTheNextSeason()
    {
        var today = QuickStart();
        var team = Store.Global.Get<TeamInfo>(0);
        var league = (League)team.Participating;
        while (league.Playoff == null)
        {
            NextDay(today);
        }

        // The table: wins, then set difference; the records add up.
        var table = league.Teams.OrderBy(league.GetRank).ToList();
        var results = table.Select(league.GetMatchResult).ToList();
        Assert.Equal(90, results.Sum(r => r.Win));
        Assert.All(results, r => Assert.Equal(18, r.Win + r.Lose));
        for (int i = 1; i < results.Count; i++)
        {
            Assert.True(results[i - 1].Win > results[i].Win || results[i - 1].Win == results[i].Win && results[i - 1].WinSet - results[i - 1].LoseSet >= results[i].WinSet - results[i].LoseSet);
        }

        // The top five go to a stepladder playoff on the days before the settlement (BO5): 5th
        // against 4th first, each winner against the next team up.
        var playoff = league.Playoff;
        Assert.Equal(table.Take(5), playoff.Teams);
        Assert.Equal(new[] { 31, 32, 33, 34 }, playoff.Schedules.Select(s => s.Date.Day));
        Assert.All(playoff.Schedules, s => Assert.Equal(2, today.Days[s.Date.Day] & 7));
        Assert.Equal((table[3], table[4]), (playoff.Schedules[0].BlueTeam, playoff.Schedules[0].RedTeam));
        Assert.Null(playoff.Schedules[1].RedTeam);
        Assert.False(league.IsEnd);

        while (today.Time.Day < 35)
        {
            NextDay(today);
        }
        Assert.True(league.IsEnd);
        Assert.Equal(3, playoff.Schedules[3].NeedWin);
        Assert.Same(table[0], playoff.Schedules[3].BlueTeam);
        Assert.Same(playoff.Schedules[2].Winner, playoff.Schedules[3].RedTeam);
        Assert.Equal(1, league.GetRank(league.Winner));
        Assert.Equal(2, league.GetRank(league.Second));
        var loser = playoff.Schedules[0].Winner == table[3] ? table[4] : table[3];
        Assert.Equal(5, league.GetRank(loser));
        Assert.Equal(table.Skip(5), league.Teams.OrderBy(league.GetRank).Skip(5));
        Assert.True(today.NowSeasonStat.LeagueEnd);
        // Every sponsor's condition is decided once the league has ended.
        Assert.NotEmpty(today.Sponsers);
        Assert.All(today.Sponsers, s => Assert.NotEqual(TFM.SponserState.None, s.State));

        // The settlement day stores the result: winners, the top scorer and the neighbours.
        Assert.Equal(3, today.TodayType & 7);
        var result = today.LastResult;
        Assert.Same(league, result.Competition);
        Assert.Same(league.Winner, result.Winner);
        var top = league.PlayerResults.Max(p => p.Kill);
        Assert.Equal(top, league.PlayerResults.Find(p => p.Athlete == result.MostKill).Kill);
        Assert.Equal(league.GetPromoted(), result.Promote);
        Assert.Null(result.Demote);

        // The worlds (day 36) are a knockout of the four seeds ending in the final on day 41.
        while (today.Time.Day < 37)
        {
            NextDay(today);
        }
        var worlds = Store.Global.QuerySingle<Competition>(c => c is Tournament) as Tournament;
        var final = worlds.Bracket.Last().Single();
        Assert.Equal((3, 41), (final.Round, final.Date.Day));
        Assert.Equal(worlds.Teams.Count - 1, worlds.Bracket.Sum(r => r.Count(s => s != null)));

        while (today.Time.Day < 48)
        {
            NextDay(today);
        }
        Assert.True(worlds.IsEnd);
        Assert.Equal(1, worlds.GetRank(worlds.Winner));
        Assert.Equal(new[] { 3, 3 }, worlds.Bracket[^2].Select(s => worlds.GetRank(s.Winner == s.BlueTeam ? s.RedTeam : s.BlueTeam)));

        // The next season: promoted and relegated teams swapped leagues, a new schedule.
        var promoted = league.GetPromoted();
        var semiPro = Store.Global.QuerySingle<Competition>(c => c.Info.Level == 2);
        NextDay(today);
        Assert.Equal(1, today.Time.Day);
        var next = Store.Global.QuerySingle<Competition>(c => c.Season == 2023 && c.Info.Level == 1);
        Assert.All(promoted, t => Assert.DoesNotContain(t, next.Teams));
        Assert.Equal(2, next.Teams.Except(league.Teams).Intersect(semiPro.Teams).Count());
        Assert.Equal(10, next.Teams.Count);
        Assert.Equal(3, today.PlayerCount);
        Assert.Equal(next.Teams.Contains(team) ? 90 : 0, Fixtures(s => s.Competition == next).Count);

        // A Pro team that wins every set of its league goes to the worlds; knocked out of them, it
        // is offered an event match on the settlement day (42).
        var starter = new GameObject("Starter").AddComponent<TestStarter>();
        (starter.Config, starter.Level, starter.TeamPower) = (PlayerHost.Config, LeagueLevel.Pro, TeamPower.Top);
        EngineLoop.Run(3);
        today = Store.Global.Get<TodayData>(0);
        while (today.Time.Day < 42)
        {
            foreach (var s in Fixtures(s => !s.IsPlaying && s.Date.Day <= today.Time.Day && (s.BlueTeam?.ID == 0 || s.RedTeam?.ID == 0) && s.BlueTeam != null))
                Play(s, For0(s, Enumerable.Repeat(today.Time.Day < 36, 3).ToArray()));
            NextDay(today);
        }
        Assert.True(Store.Global.Get<TeamInfo>(0).Participating is Tournament t && t.Winner.ID != 0);
        Assert.Equal(48, today.EventLast);
    }

    // The hub: reads and answers the day's news as a person would (close, or the first choice).
    static void ReadNews(TodayData today)
    {
        for (int i = 0; i < 40 && (today.News.Count > 0 || FocusStack.Top != PlayerHost.Find<InGameManager>().Main); i++)
        {
            var panel = PlayerHost.Find<InGameManager>().NewsPanel;
            PlayerHost.Execute(panel.isActiveAndEnabled && today.NewsAll.Any(n => n.NeedConfirm) ? "NewsPanel.Answer 0" : "NewsPanel.Close");
        }
        foreach (var news in today.NewsAll.Where(n => n.NeedConfirm).ToList())
        {
            PlayerHost.Find<InGameManager>().NewsPanel.Open(news);
            PlayerHost.Execute("NewsPanel.Answer 0");
        }
    }

    // Y opens the next-day popup, its button runs the day; frames run until the hub is back or
    // another scene is loaded.
    static void HubNextDay(TodayData today)
    {
        ReadNews(today);
        PlayerHost.Execute("press Y");
        Assert.Same(PlayerHost.Find<InGameManager>().NextPopup, FocusStack.Top);
        PlayerHost.Execute("InGameManager.NextDay");
        int day = today.Time.Day;
        // The other fixtures run on a worker while the progress bar is shown.
        var until = System.DateTime.Now.AddSeconds(120);
        for (int i = 0; System.DateTime.Now < until && today.Time.Day == day && SceneManager.GetActiveScene().name == "InGameScene"; i++)
        {
            EngineLoop.Frame();
            if (i % 10 == 0) System.Threading.Thread.Sleep(1);
        }
        EngineLoop.Run(3);
    }

    [Fact]
    public void Job6TheHubMovesTheDayOnToMatchesAndTheSeasonResult()
    {
        var today = QuickStart();
        var errors = new List<string>();
        Application.logMessageReceived += (m, st, t) => { if (t == LogType.Exception || t == LogType.Error) errors.Add(m + st); };
        var main = PlayerHost.Find<InGameManager>().Main;
        var team = Store.Global.Get<TeamInfo>(0);

        // A normal day: news shown, the day moves on, recruits are searched.
        Assert.Contains(today.NewsAll, n => n is RecruitStartNews);
        HubNextDay(today);
        Assert.Equal(("InGameScene", 2), (SceneManager.GetActiveScene().name, today.Time.Day));
        Assert.Same(main, FocusStack.Top);

        // X opens the weekly panel on a day without a match.
        ReadNews(today);
        PlayerHost.Execute("press X");
        Assert.True(PlayerHost.Find<WeeklyPanel>());
        PlayerHost.Execute("InGameManager.Close");

        // The sponsors (day 5) need an answer; the first match day loads the match scene.
        while (today.Time.Day < 7)
        {
            HubNextDay(today);
        }
        Assert.Contains(today.NewsAll, n => n is SponserNews s && s.IsComplete);
        Assert.NotEmpty(today.Sponsers);
        Assert.Contains(today.NewsAll, n => n is RosterNews);
        HubNextDay(today);
        Assert.Equal(("MatchScene", 7), (SceneManager.GetActiveScene().name, today.Time.Day));
        Assert.True(errors.Count == 0, string.Join("\n", errors));
        // The other fixtures of the day are played while the player's match is on.
        Assert.All(Fixtures(s => s.Date.Day == 7 && s.BlueTeam != team && s.RedTeam != team), s => Assert.True(s.IsPlaying));

        // The season up to the settlement day; the awards load the season's result.
        PlayerHost.Load("InGameScene");
        while ((today.TodayType & 7) != 3)
        {
            NextDay(today);
        }
        PlayerHost.Load("InGameScene");
        ReadNews(today);
        PlayerHost.Execute("press Y");
        Assert.Same(PlayerHost.Find<InGameManager>().AwardPopup, FocusStack.Top);
        PlayerHost.Execute("InGameManager.NextDay");
        EngineLoop.Run(200);
        Assert.Equal(("SeasonResultScene", 36), (SceneManager.GetActiveScene().name, today.Time.Day));
        Assert.Same(today.LastResult.Winner, team.Participating.Winner);
        // The scene shows the result; its close saves the career and returns to the hub, where a
        // continue opens the day after the awards.
        var shown = PlayerHost.Execute("show");
        Assert.Contains(I18n.Info.Table.Get("in_game.season_result.winner", new Dictionary<string, string> { { "team", today.LastResult.Winner.Name },
            { "gold", today.LastResult.WinnerGold.ToString() }, { "item", Store.Global.Config.Items[today.LastResult.WinnerItemType][today.LastResult.WinnerItemID].Key } }), shown);
        Assert.Contains(string.Join(", ", today.LastResult.Promote.Select(t => t.Name)), shown);
        PlayerHost.Execute("SeasonResultBoard.Close");
        Assert.Equal("InGameScene", SceneManager.GetActiveScene().name);
        Store.Global = null;
        PlayerHost.Load("InGameScene");
        Assert.Equal((2022, 36), (Store.Global.Get<TodayData>(0).Time.Season, Store.Global.Get<TodayData>(0).Time.Day));
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    class Sdk : ISDK
    {
        public readonly List<string> Achievements = new List<string>();
        public readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
        public void SetAchievement(string name) => Achievements.Add(name);
        public void AddStatInt(string stat, int added) => Stats[stat] = Stats.GetValueOrDefault(stat) + added;
        public void MaxStatInt(string stat, int value) => Stats[stat] = Math.Max(Stats.GetValueOrDefault(stat), value);
        public void DeleteFile(string name) { }
        public void WriteFile(string name, byte[] contents) { }
        public IEnumerable<string> ListFile() => new string[0];
        public byte[] ReadFile(string name) => null;
        public DateTime FileTime(string path) => DateTime.MinValue;
        public bool CanMultiplay() => false;
    }

    [Fact]
    public void MatchesAndSetsReachTheAchievements()
    {
        var today = QuickStart();
        var sdk = new Sdk();
        SDK.Instance = sdk;
        var saved = Store.Global.Get<EventData>(0);
        var mine = Fixtures(s => s.Competition != null && (s.BlueTeam.ID == 0 || s.RedTeam.ID == 0)).OrderBy(s => s.Date.Day).ToList();

        // A league match won 2-0: the first win; each set's win and champions in the statistics.
        Play(mine[0], For0(mine[0], true, true));
        Assert.Contains("01_FIRST_WIN", sdk.Achievements);
        Assert.Equal((2, 0), (saved.GetInt("Ending/Win"), saved.GetInt("Ending/Lose")));
        var champion = Store.Global.Query<GameStat>(g => g.Schedule == mine[0]).First().ChampStat.First(c => c.Athlete.Team.ID == 0).Stat.Champion;
        Assert.Equal(2, saved.GetInt("Ending/Champ/" + champion + "/Win"));
        Assert.Equal(2, saved.GetInt("Achievement/Streak/" + champion));

        // The athlete's champion ranking: his sets by champion, the most played first.
        var athlete = Store.Global.Get<TeamInfo>(0).Athletes.First(a => a.Belong == AthleteBelong.FirstTeam);
        var ranks = GameStat.GetChampionRanks(Store.Global.Config.Game, athlete);
        Assert.Equal(2, ranks.Sum(r => r.PickCount));
        Assert.Equal((1f, 1f), (ranks[0].WinRate, ranks[0].BanpickRate * 2 / ranks[0].PickCount));

        // A match lost, then one won in sudden death: no new league win for a loss.
        Play(mine[1], For0(mine[1], false, false));
        Assert.Single(sdk.Achievements, "01_FIRST_WIN");
        Assert.Equal(2, saved.GetInt("Ending/LoseStreak"));
        var setting = Store.Global.Config.Game.Setting;
        Play(mine[2], For0(mine[2], true, true), setting.GameLength + setting.FramePerSecond * 10 + 1);
        Assert.Contains("14_SUDDEN_DEATH", sdk.Achievements);
        Assert.Equal(2, sdk.Stats["TotalLeagueWinCount"]);

        // Other teams' matches leave the player's streaks and statistics alone.
        champion = Store.Global.Query<GameStat>(g => g.Schedule == mine[2]).Last().ChampStat.First(c => c.Athlete.Team.ID == 0).Stat.Champion;
        var (streak, count) = (saved.GetInt("Achievement/Streak/" + champion), sdk.Achievements.Count);
        Assert.True(streak > 0);
        Play(Fixtures(s => s.Competition != null && s.BlueTeam.ID != 0 && s.RedTeam.ID != 0).First(), null, setting.GameLength * 2);
        Assert.Equal((streak, count, 2), (saved.GetInt("Achievement/Streak/" + champion), sdk.Achievements.Count, saved.GetInt("Ending/WinStreak")));

        // A best of five lost 0-2 then won 3-2 is a reverse sweep.
        var bo5 = new MatchSchedule { BlueTeam = mine[3].BlueTeam, RedTeam = mine[3].RedTeam, NeedWin = 3, PlayerCount = 2, Date = new SeasonTime(2022, 1) };
        Store.Global.Add(bo5);
        Play(bo5, For0(bo5, false, false, true, true, true));
        Assert.Contains("08_REVERSE_WIN", sdk.Achievements);

        // The worlds: a knockout of the four seeds, the final on the last match day; team 0 wins it.
        today.Time.Day = 36;
        var pool = today.Worlds.Take(15).Prepend(Store.Global.Get<TeamInfo>(0)).ToList();
        var worlds = (Tournament)Store.Global.Config.Worlds.CreateTournament(pool.Take(4).ToList(), pool.Skip(4).Take(4).ToList(), pool.Skip(8).Take(4).ToList(), pool.Skip(12).ToList()).CreateCompetition(2022);
        Store.Global.Add<Competition>(worlds);
        Store.Global.Add(worlds.CreateSchedule(new RandomWrapper(3), 0));
        Assert.Equal(new[] { 37, 38, 39, 41 }, worlds.Bracket.Select(r => r[0].Date.Day));
        Assert.Equal((0, 2), (today.Days[40] & 7, today.Days[41] & 7));
        foreach (var round in worlds.Bracket)
        {
            foreach (var s in round)
            {
                Play(s, s.BlueTeam.ID == 0 || s.RedTeam.ID == 0 ? For0(s, true, true, true) : null);
            }
        }
        Assert.Contains("07_WORLD", sdk.Achievements);
        Assert.Equal((1, 2), (worlds.GetRank(Store.Global.Get<TeamInfo>(0)), worlds.GetRank(worlds.Second)));
        Assert.Equal(16 - 8, worlds.Teams.Count(t => worlds.GetRank(t) == 9));
    }

    [Fact]
    public void Job9AWonMatchSetsTheStatsThroughTheSdk()
    {
        var shared = PlayerTests.TempDir();
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", shared);
        var today = QuickStart();
        Assert.IsType<SteamworksHandler>(SDK.Instance);
        int before = Steamworks.SteamUserStats.GetStatInt("TotalLeagueWinCount");
        // The hub's auto play of the player's fixture (a forced win), as InGameManager.AutoRun does.
        var f = Fixtures(s => s.BlueTeam?.ID == 0 || s.RedTeam?.ID == 0).First();
        GameRunner.RunAutoSchedule(f, true, f.BlueTeam.ID == 0 ? GamePlayType.Win : GamePlayType.Lose);
        Assert.Equal(before + 1, Steamworks.SteamUserStats.GetStatInt("TotalLeagueWinCount"));
        // The achievement itself goes to GOG, kept in the local GOG user's files, beside a copy of the save.
        var got = Directory.GetFiles(Path.Combine(shared, "gog"), "achievements.json", SearchOption.AllDirectories).Single();
        Assert.Contains("01_FIRST_WIN", Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(File.ReadAllText(got)));
        Assert.Single(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(got), "storage"), "slot_*.tfm"));
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", null);
    }

    [Fact]
    public void NewsAnswersAndUpgradesReachTheirEvents()
    {
        var today = QuickStart();
        var sdk = new Sdk();
        SDK.Instance = sdk;
        var team = Store.Global.Get<TeamInfo>(0);
        var hub = PlayerHost.Find<InGameManager>();
        ReadNews(today);

        // A practice call holds the day until an opponent is taken.
        var practice = new MatchSchedule { RedTeam = team, Date = new SeasonTime(2022, 1), NeedWin = 1, PlayerCount = 2, MatchInfoKey = "match.practice" };
        Store.Global.Add(practice);
        var rivals = team.Participating.Teams.Skip(1).Take(3).ToList();
        today.AddNews(new PracticeNews(today.Time, rivals));
        EngineLoop.Run(1);
        PlayerHost.Execute("press Y");
        Assert.NotSame(hub.NextPopup, FocusStack.Top);
        PlayerHost.Execute("NewsPanel.Answer 1");
        Assert.Same(rivals[1], practice.BlueTeam);

        // An interview's answer cheers up the athletes of its kind and puts off the others.
        var kinds = team.Athletes.Select(a => (a.InterviewType, a.Condition)).ToList();
        today.AddInterview("win_streak", new List<int> { 1, 3, 2, 4 }, null);
        EngineLoop.Run(1);
        PlayerHost.Execute("NewsPanel.Answer 0");
        int up = kinds.Count(k => k.InterviewType == 1);
        Assert.Equal((up, team.Athletes.Count - up), (sdk.Stats["LockerRoomUpCount"], sdk.Stats["LockerRoomDownCount"]));
        Assert.All(team.Athletes.Zip(kinds), p => Assert.Equal(p.Second.InterviewType == 1, p.First.Condition > p.Second.Condition));

        // Renewing the contracts signs each athlete for one more season of his career.
        today.Gold = 100000;
        today.AddNews(new ContractNews(today.Time));
        EngineLoop.Run(1);
        PlayerHost.Execute("NewsPanel.Answer 0");
        Assert.Equal(1, sdk.Stats["MaxContractYear"]);
        Assert.False(today.NewsAll.Any(n => n.NeedConfirm));

        // A facility upgrade bought counts as done.
        Store.Global.Config.Upgrades.First(u => u.OkPre(0) && !u.IsDone(0)).Apply(0);
        Assert.Equal(1, sdk.Stats["DoneUpgrade"]);
    }
}
