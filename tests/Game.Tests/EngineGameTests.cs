using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Banpick;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The match engine (Game, GameRunner, the rules) and job 7: a match played from MatchScene.
[Collection("Engine")]
public class EngineGameTests : IDisposable
{
    public void Dispose() => Steamworks.SteamClient.Shutdown();

    // A store on the shipped config with no career: what a game reads through it.
    static Config Bare()
    {
        EngineLoop.Reset();
        var dir = PlayerTests.TempDir();
        Application.SetPersistentDataPath(dir);
        FileHandler.PersistentDataPath = dir;
        PlayerHost.Boot();
        Store.Global = new Store(PlayerHost.Config, "", new RandomWrapper(1), false);
        return PlayerHost.Config;
    }

    static Athlete MakeAthlete(int stat, int defence = -1) => new Athlete(false, new AthleteStat
    {
        Attack = ExpValue.ByStatValue(stat),
        Defence = ExpValue.ByStatValue(defence < 0 ? stat : defence),
        Exp = new List<ChampionExp>()
    }, new RandomWrapper(2)) { Properties = new List<AthleteProperty>() };

    // Four a side: blue's champions and athletes, then red's.
    static Game MakeGame(Config config, int seed, string[] champions, int blueStat = 10, int redStat = 10, GameRule rule = null, int defence = -1)
    {
        var game = new Game(4, 1, 2, config.Game, null, null, new RandomWrapper(seed), false, rule);
        for (int i = 0; i < 8; i++)
            game.AddChampion(champions[i], i < 4 ? TeamType.Blue : TeamType.Red, MakeAthlete(i < 4 ? blueStat : redStat, defence));
        return game;
    }

    static readonly string[] Picks = { "Knight", "Archer", "Wizard", "Cleric", "Ninja", "Gunner", "Pyromancer", "Druid" };

    static List<GameFrameData> Frames(Game game)
    {
        var queue = GameRunner.RunGame(game);
        var frames = new List<GameFrameData>();
        var until = DateTime.Now.AddSeconds(30);
        while ((frames.Count == 0 || !frames[^1].IsEnd) && DateTime.Now < until)
        {
            if (queue.TryDequeue(out var frame)) frames.Add(frame);
            else Thread.Sleep(1);
        }
        return frames;
    }

    [Fact]
    public void GameRunsThroughGameRunnerToAnEndWhoseWinnerTheFramesShow()
    {
        var config = Bare();
        var game = MakeGame(config, 3, Picks);
        var frames = Frames(game);

        var last = frames[^1];
        Assert.True(last.IsEnd && game.IsEnd);
        Assert.Equal(Enumerable.Range(1, frames.Count), frames.Select(f => f.Frame));
        Assert.True(last.Frame >= config.Game.Setting.GameLength);
        // The kills the frames report are the score, and the side ahead won.
        var kills = frames.SelectMany(f => f.Events).OfType<KillEvent>().ToList();
        Assert.Equal(last.BlueScore, kills.Count(k => k.Team == TeamType.Blue));
        Assert.Equal(last.RedScore, kills.Count(k => k.Team == TeamType.Red));
        Assert.NotEqual(last.BlueScore, last.RedScore);
        Assert.Equal(last.BlueScore > last.RedScore ? TeamType.Blue : TeamType.Red, last.Winner);
        Assert.Equal(last.BlueScore, last.Entities.Where(e => e.Team == TeamType.Blue).Sum(e => e.Kill));
        Assert.Equal(kills.Count, last.Entities.Sum(e => e.Death));
        // The dead come back at their side's start; champions move and act.
        var respawn = frames.SelectMany(f => f.Events).OfType<RespawnEvent>().First();
        Assert.Equal(Picks.Contains(respawn.Entity) && Array.IndexOf(Picks, respawn.Entity) < 4 ? 60 : Game.Width - 60, respawn.X);
        Assert.Contains(frames, f => f.Entities.Any(e => e.Action == "Ult"));
        Assert.True(last.Entities.All(e => e.Dealing > 0));
    }

    [Fact]
    public void TiedSetPlaysOnIntoSuddenDeathWhereTheDeadLeaveAndItStillEnds()
    {
        var config = Bare();
        int length = config.Game.Setting.GameLength, fps = config.Game.Setting.FramePerSecond;
        foreach (var (seed, defence) in new[] { (3, 2000), (2, 9999) })
        {
            // Athletes who can hardly be hurt: no kill in regulation.
            var game = MakeGame(config, seed, Picks, 1, 1, defence: defence);
            var frames = Frames(game);
            var last = frames[^1];
            Assert.True(last.IsEnd && last.Frame > length + fps * 10);
            Assert.Empty(frames.Where(f => f.Frame <= length).SelectMany(f => f.Events).OfType<KillEvent>());
            var removed = frames.SelectMany(f => f.Events).OfType<RemoveEntityEvent>().ToList();
            if (defence == 2000)
            {
                // The first kill of sudden death ends it; its victim does not come back.
                Assert.Equal(frames.SelectMany(f => f.Events).OfType<KillEvent>().Last().Victim, Assert.Single(removed).Entity);
                Assert.Equal(last.BlueScore > last.RedScore ? TeamType.Blue : TeamType.Red, last.Winner);
            }
            else
            {
                // A minute into sudden death the damage dealt decides.
                Assert.Equal(length + fps * 70, last.Frame);
                Assert.Equal(game.GetDealing(TeamType.Blue) > game.GetDealing(TeamType.Red) ? TeamType.Blue : TeamType.Red, last.Winner);
            }
        }
    }

    [Fact]
    public void StrongerAthletesWinMoreSeededGamesAndTheSeedReplaysAGame()
    {
        var config = Bare();
        int strongWins = 0;
        for (int seed = 0; seed < 12; seed++)
        {
            // The strong side plays either side and either set of champions.
            var swap = seed % 2 == 1;
            var champions = seed % 4 < 2 ? Picks : Picks.Skip(4).Concat(Picks.Take(4)).ToArray();
            var game = MakeGame(config, seed, champions, swap ? 8 : 18, swap ? 18 : 8);
            while (!game.IsEnd) game.Step();
            if (game.Winner == (swap ? TeamType.Red : TeamType.Blue)) strongWins++;
        }
        Assert.True(strongWins >= 10, $"the stronger side won {strongWins} of 12");

        var a = MakeGame(config, 42, Picks);
        var b = MakeGame(config, 42, Picks);
        while (!a.IsEnd) { a.Step(); b.Step(); }
        Assert.Equal((a.Frame, a.BlueScore, a.RedScore), (b.Frame, b.BlueScore, b.RedScore));
    }

    [Fact]
    public void RulesChangeWhatTheyNameWhenTheGameStarts()
    {
        var config = Bare();
        var plain = MakeGame(config, 1, Picks);
        var patched = MakeGame(config, 1, Picks, rule: new PatchRule { MoveSpeed = 3, Attack = -50, AttackFrame = -50, SkillFrame = -80, Defence = 200 });
        plain.Step();
        patched.Step();
        for (int i = 0; i < 8; i++)
        {
            PatchData p = plain.Champions[i].GetPatch(), q = patched.Champions[i].GetPatch();
            var info = plain.Champions[i].Info;
            var attack = info.GetAction("BaseAttack");
            Assert.Equal(p.MoveSpeed + 3, q.MoveSpeed);
            Assert.InRange(q.Attack, p.Attack / 2, p.Attack / 2 + 1);
            Assert.InRange(q.Magic, p.Magic / 2, p.Magic / 2 + 1);
            Assert.Equal(p.Defence * 3, q.Defence);
            Assert.InRange(attack.EndFrame + attack.Delay + q.AttackSpeed, (attack.EndFrame + attack.Delay) / 2, (attack.EndFrame + attack.Delay + 1) / 2);
            Assert.InRange(info.GetAction("Skill").Delay + q.SkillCool, info.GetAction("Skill").Delay / 5, info.GetAction("Skill").Delay / 5 + 1);
            Assert.Equal(p.MaxHp, q.MaxHp);
        }

        // Weak athletes: stats count for less, so strong athletes gain less power.
        var weak = MakeGame(config, 1, Picks, 30, 30, new AthleteRule());
        var strong = MakeGame(config, 1, Picks, 30, 30);
        weak.Step();
        strong.Step();
        Assert.True(weak.Champions[0].Power < strong.Champions[0].Power && weak.Champions[0].Power > 100);

        // A speed game is half as long; in a damage match the damage dealt decides.
        var speed = MakeGame(config, 5, Picks, rule: new SettingRule());
        speed.Step();
        Assert.Equal((config.Game.Setting.GameLength / 2, plain.RespawnTime / 2), (speed.Length, speed.RespawnTime));
        for (int seed = 0; seed < 4; seed++)
        {
            var damage = MakeGame(config, seed, Picks, rule: new DamageRule());
            while (!damage.IsEnd) damage.Step();
            Assert.Equal(damage.GetDealing(TeamType.Blue) > damage.GetDealing(TeamType.Red) ? TeamType.Blue : TeamType.Red, damage.Winner);
            Assert.Equal(config.Game.Setting.GameLength, damage.Frame);
        }
    }
}

// The title's demo match (job 1) on GameView: views made, moved, killed and back, then a new match.
[Collection("Engine")]
public class TitleDemoTests : IDisposable
{
    public void Dispose() => Steamworks.SteamClient.Shutdown();

    [Fact]
    public void TitleDemoPlaysItsFramesOnTheViewsAndStartsAgain()
    {
        PlayerTests.Boot();
        PlayerHost.Load("TitleScene");
        var demo = PlayerHost.Find<TitleGameRunner>();
        demo.PlaySpeed = 20;
        int kills = 0, respawns = 0;
        demo.Subscribe<KillEvent>(e => kills++);
        demo.Subscribe<RespawnEvent>(e => respawns++);
        PlayerHost.Execute("wait 40");
        var views = demo.EntityViews.Select(v => v.GetComponent<ChampionView>()).ToList();
        Assert.Equal(8, views.Count);
        Assert.Equal(4, views.Count(v => v.Team == TeamType.Blue));
        var start = views.Select(v => v.transform.localPosition).ToList();
        var until = DateTime.Now.AddSeconds(120);
        for (int i = 0; DateTime.Now < until && demo.EntityViews.Contains(views[0].gameObject); i++)
        {
            EngineLoop.Frame();
            if (i % 20 == 0) Thread.Sleep(1);
        }
        // The champions moved and fought; the dead were off the field until they came back.
        Assert.Contains(views, v => v.transform.localPosition != start[views.IndexOf(v)]);
        Assert.True(kills > 0 && respawns > 0);
        Assert.Equal(kills, views.Sum(v => v.Stat.Death));
        Assert.True(views.All(v => v.Stat.Dealing > 0));
        // The finished match's views are gone and the next match has its own.
        PlayerHost.Execute("wait 120");
        Assert.False(views[0]);
        Assert.Equal(8, demo.EntityViews.Count(v => v));
    }
}

[Collection("Engine")]
public class MatchJobTests : IDisposable
{
    public void Dispose() => Steamworks.SteamClient.Shutdown();

    // Frames run until done; a tutorial page shown on the way is closed as the player would.
    static void Until(Func<bool> done)
    {
        var tutorial = PlayerHost.Find<TutorialHandler>();
        var until = DateTime.Now.AddSeconds(120);
        for (int i = 0; DateTime.Now < until && !done(); i++)
        {
            EngineLoop.Frame();
            if (i % 20 == 0) Thread.Sleep(1);
            if (tutorial && new[] { tutorial.AfterIntroPage, tutorial.SelectPage, tutorial.BanpickPage, tutorial.SwapPage, tutorial.GamePage }.Any(p => p.activeSelf))
                PlayerHost.Execute("TutorialHandler.Close");
        }
        Assert.True(done());
    }

    // A new career as the new-game panel makes it (New Game+'s with plus), moved on to the player's first league match day.
    static MatchSchedule CareerAtMatchDay(int seed = 7, GamePlusData plus = null)
    {
        PlayerTests.Boot();
        PlayerHost.Load("TitleScene");
        var rand = new RandomWrapper(seed);
        FileHandler.SetPrefsString("RecentPlaying", "slot_match.tfm");
        Store.Global = new Store(PlayerHost.Config, "slot_match.tfm", rand, false);
        GameData.CreateNewGame(new TeamInfo { NameKey = "Us", Symbol = 3 }, "Coach", 0, PlayerHost.Config, PlayerHost.Config.Hair, rand, plus);
        var today = Store.Global.Get<TodayData>(0);
        MatchSchedule Fixture() => Store.Global.QuerySingle<MatchSchedule>(m => (m.BlueTeam?.ID == 0 || m.RedTeam?.ID == 0)
            && m.Date.Season == today.Time.Season && m.Date.Day == today.Time.Day);
        while (Fixture()?.Competition == null) TodayData.ToNext(rand);
        return Fixture();
    }

    // The draft of a set: each turn of the rule is the player's (a slot chosen) or the AI's (a
    // choice on its turn is refused, then the AI's search moves), in the rule's order.
    static void Draft(MatchHandler handler, TeamType mine)
    {
        var view = PlayerHost.Find<BanPickView>();
        var turns = Banpick.BanpickUtil.GetTurns(Store.Global.Get<TodayData>(0).BanpickRule);
        Until(() => handler.Phase == MatchPhase.BanPick);
        var before = view.Slots.Count(s => s.Selected);
        for (int turn = 0; turns[turn].Item2 > 0; turn++)
        {
            Until(() => view.State == (turns[turn].Item3 ? BanPickState.Pick : BanPickState.Ban));
            var (team, _, isPick) = turns[turn];
            Assert.Equal(before + turn, view.Slots.Count(s => s.Selected));
            var taken = view.Slots.Where(s => s.Selected).ToList();
            var free = view.Slots.First(s => s.CanSelect());
            // The panel takes clicks on the player's turns only, on either side.
            Assert.Equal(team == mine, free.GetComponent<UnityEngine.UI.Button>().IsInteractable());
            // On the AI's turn the click is made with no frame after it, so the AI's own move
            // (which may take the same champion) cannot land before the refusal is checked.
            if (team == mine) PlayerHost.Execute($"BanPickView.Choose {free.Info.Name}");
            else view.Choose(free.Info.Name);
            if (team != mine)
            {
                Assert.False(free.Selected);
                Until(() => view.Slots.Count(s => s.Selected) == before + turn + 1);
                free = view.Slots.Single(s => s.Selected && !taken.Contains(s));
            }
            Assert.True(free.Selected);
            Until(() => view.State != BanPickState.Wait);
            Assert.Equal(isPick ? team == TeamType.Blue : false, free.BluePick.activeSelf);
            Assert.Equal(isPick ? team == TeamType.Red : false, free.RedPick.activeSelf);
            Assert.Equal(!isPick, free.Ban.activeSelf);
        }
        Until(() => handler.Phase == MatchPhase.Ready);
    }

    // A set where the player is red (the first of career 1's first match) is drafted by clicks.
    [Fact]
    public void PlayerDraftsAsTheRedSide()
    {
        CareerAtMatchDay(1);
        PlayerHost.Load("MatchScene");
        var handler = PlayerHost.Find<MatchHandler>();
        Until(() => handler.Phase == MatchPhase.Select);
        Assert.Equal(0, handler.RedTeam.ID);
        PlayerHost.Execute("press Y");
        Draft(handler, TeamType.Red);
        // A taken slot made again for a new draft can be chosen again.
        var view = PlayerHost.Find<BanPickView>();
        var slot = view.Slots.First(s => s.Selected);
        slot.Init(view, slot.Info, TeamType.Red);
        Assert.True(slot.CanSelect());
    }

    // New Game+'s time per turn: the header counts the player's turn down, and when it runs out the
    // AI bans for the player; with no time (0) the player's turn waits.
    [Fact]
    public void TheAiMovesForThePlayerWhoseTimeRunsOut()
    {
        CareerAtMatchDay(plus: new GamePlusData { PlayerCount = 2, BanpickTime = 10 });
        PlayerHost.Load("MatchScene");
        var handler = PlayerHost.Find<MatchHandler>();
        var view = PlayerHost.Find<BanPickView>();
        Until(() => handler.Phase == MatchPhase.Select);
        PlayerHost.Execute("press Y");
        // The player is blue: the first ban is theirs.
        Until(() => view.State == BanPickState.Ban);
        var taken = view.Slots.Count(s => s.Selected);
        PlayerHost.Execute("wait 90");
        Assert.Equal("9", handler.HeadPanel.Timer.GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(taken, view.Slots.Count(s => s.Selected));
        Until(() => view.Slots.Count(s => s.Selected) == taken + 1);
        Store.Global.Get<GamePlusData>(0).BanpickTime = 0;
        Until(() => view.State == BanPickState.Pick);
        PlayerHost.Execute("wait 1200");
        Assert.Equal((BanPickState.Pick, taken + 2), (view.State, view.Slots.Count(s => s.Selected)));
    }

    [Fact]
    public void UnwatchedFixturesAreDecidedTheWayGiven()
    {
        var match = CareerAtMatchDay();
        var others = Store.Global.Query<MatchSchedule>(m => m.Date.Day == match.Date.Day && m != match);
        var rule = Banpick.BanpickUtil.GetTurns(Store.Global.Get<TodayData>(0).BanpickRule);
        // Simulated: drafted by the rule's turns and played; each set stored with its numbers.
        GameRunner.RunAutoSchedule(others[0], true, GamePlayType.Simulation);
        var sets = Store.Global.Query<GameStat>(g => g.Schedule == others[0]);
        Assert.Equal((others[0].NeedWin, others[0].BlueScore + others[0].RedScore), (Math.Max(others[0].BlueScore, others[0].RedScore), sets.Count));
        Assert.Equal(others[0].BlueKill + others[0].RedKill, sets.Sum(g => g.BlueScore + g.RedScore));
        foreach (var g in sets)
        {
            Assert.Equal(rule.Count(t => t.Item2 > 0 && !t.Item3), g.BlueBan.Count + g.RedBan.Count);
            Assert.Equal((others[0].PlayerCount, others[0].PlayerCount), (g.BluePick.Count, g.RedPick.Count));
            Assert.Empty(g.BluePick.Intersect(g.RedPick.Concat(g.BlueBan).Concat(g.RedBan)));
            Assert.All(g.ChampStat, s => Assert.Contains(s.Athlete.Team, new[] { g.BlueTeam, g.RedTeam }));
            Assert.Equal(g.BlueScore, g.ChampStat.Where(s => s.Athlete.Team == g.BlueTeam).Sum(s => s.Stat.Kill));
        }
        // Forced: the blue side wins (or loses) every set; nothing is stored without saveStat.
        GameRunner.RunAutoSchedule(others[1], false, GamePlayType.Win);
        GameRunner.RunAutoSchedule(others[2], false, GamePlayType.Lose);
        Assert.Equal((others[1].NeedWin, 0, 0, others[2].NeedWin), (others[1].BlueScore, others[1].RedScore, others[2].BlueScore, others[2].RedScore));
        Assert.True(others[1].IsPlaying && others[1].BlueKill > others[1].RedKill);
        Assert.Empty(Store.Global.Query<GameStat>(g => g.Schedule == others[1]));
    }

    [Fact]
    public void PriestsHealTheirSideAndTheHealCountsInTheAthletesResultsAndChampionRanks()
    {
        var match = CareerAtMatchDay();
        TeamInfo us = match.BlueTeam.ID == 0 ? match.BlueTeam : match.RedTeam, them = us == match.BlueTeam ? match.RedTeam : match.BlueTeam;
        var game = new Game(2, 1, match.NeedWin, PlayerHost.Config.Game, us, them, new RandomWrapper(3), false);
        game.AddChampion("Cleric", TeamType.Blue, us.Athletes[0]);
        game.AddChampion("Knight", TeamType.Blue, us.Athletes[1]);
        game.AddChampion("Druid", TeamType.Red, them.Athletes[0]);
        game.AddChampion("Ninja", TeamType.Red, them.Athletes[1]);
        while (!game.IsEnd) game.Step();
        Assert.Equal(new[] { true, false, true, false }, game.Champions.Select(c => c.Stat.Healing > 0));
        // The set is stored as MatchHandler.CloseMatch stores it.
        game.SaveStat(match, game.Winner, game.BlueScore, game.RedScore, game.Champions.Select(c => new AthleteMatchStat { AthleteID = c.Athlete.Athlete.ID, Stat = c.Stat }).ToList());
        foreach (var c in game.Champions) match.ApplyPlayerResult(game, c.Stat, c.Athlete.Athlete);
        var heal = game.Champions[0].Stat.Healing;
        Assert.Equal((heal, heal), (us.Athletes[0].Result.Heal, match.Competition.PlayerResults.Find(r => r.Athlete == us.Athletes[0]).Heal));
        Assert.Equal(heal, GameStat.GetChampionRanks(PlayerHost.Config.Game, us.Athletes[0]).Single().AverHeal);
    }

    [Fact]
    public void PlayerPlaysAMatchDayFromTheIntroToItsSavedResult()
    {
        var match = CareerAtMatchDay();
        var them = match.BlueTeam.ID == 0 ? match.RedTeam : match.BlueTeam;
        PlayerHost.Load("MatchScene");
        var handler = PlayerHost.Find<MatchHandler>();
        // The day's other fixtures are played when the match starts.
        Assert.Empty(Store.Global.Query<MatchSchedule>(m => m.Date.Day == match.Date.Day && m != match && !m.IsPlaying));
        (string, string) swapped = default;
        for (int set = 1; !match.IsPlaying; set++)
        {
            Until(() => handler.Phase == MatchPhase.Select);
            Assert.Equal(set, handler.NowSet);
            // Sides swap every set.
            Assert.Same(set % 2 == 1 ? match.BlueTeam : match.RedTeam, handler.BlueTeam);
            var mine = handler.BlueTeam.ID == 0 ? TeamType.Blue : TeamType.Red;
            var slots = mine == TeamType.Blue ? handler.BlueAthletes : handler.RedAthletes;
            var lineup = Store.Global.Get<TeamInfo>(0).Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).Take(2).ToList();
            if (set == 2)
            {
                // The lineup is chosen again: the first athlete taken out and put back plays second.
                PlayerHost.Execute($"MatchSelectPanel.Toggle {lineup[0].ID}");
                PlayerHost.Execute($"MatchSelectPanel.Toggle {lineup[0].ID}");
                lineup.Reverse();
            }
            PlayerHost.Execute("press Y");
            Draft(handler, mine);
            Assert.Equal(lineup, slots.Take(2).Select(s => s.GetInfo()));
            if (set == 2)
            {
                // The player swaps the champions of two athletes before the game, clicking their cards.
                var (a, b) = (slots[0].Champion, slots[1].Champion);
                PlayerHost.Execute($"SwapHandler.Select {slots[0].name}");
                PlayerHost.Execute($"SwapHandler.Select {slots[1].name}");
                Assert.Equal((b, a), (slots[0].Champion, slots[1].Champion));
                swapped = (slots[0].GetInfo().Name, b);
            }
            if (set == 1)
            {
                // The team's plan: View opens it, Y closes it (and does not start the game).
                PlayerHost.Execute("press View");
                PlayerHost.Execute("StrategyPanel.SetTiming 2");
                PlayerHost.Execute("press Y");
                Assert.Equal((StrategyUltTiming.Late, MatchPhase.Ready), (Store.Global.Get<TeamInfo>(0).Strategy.Timing, handler.Phase));
            }
            PlayerHost.Find<GameView>().PlaySpeed = 10;
            PlayerHost.Execute("press Y");
            Until(() => handler.Phase == MatchPhase.EndMatch);
            Assert.True(handler.ResultPanel.gameObject.activeSelf);
            Assert.Equal(handler.BlueScore + handler.RedScore, handler.BlueAthletes.Concat(handler.RedAthletes).Sum(s => s.Stat.Stat.Kill));
            // A second click finds the panel closed and changes nothing.
            PlayerHost.Execute("MatchResultPanel.Process");
            PlayerHost.Execute("MatchResultPanel.Process");
        }
        // A new career's first match showed the tutorial's pages, each closed once.
        Assert.All(new[] { "AfterIntroPage", "SelectPage", "BanpickPage", "SwapPage", "GamePage" }, p => Assert.Equal(1, FileHandler.GetPrefsInt("Tutorial." + p)));
        // The fixture ends when a side has its sets: each set's record is stored and the table has it.
        Assert.Equal(match.NeedWin, Math.Max(match.BlueScore, match.RedScore));
        Assert.True(Math.Min(match.BlueScore, match.RedScore) < match.NeedWin);
        var sets = Store.Global.Query<GameStat>(g => g.Schedule == match).OrderBy(g => g.Set).ToList();
        Assert.Equal(match.BlueScore + match.RedScore, sets.Count);
        Assert.All(sets, g => Assert.Equal(2 * match.PlayerCount, g.BluePick.Count + g.RedPick.Count));
        Assert.Equal(match.BlueKill, sets.Sum(g => g.BlueTeam == match.BlueTeam ? g.BlueScore : g.RedScore));
        Assert.Contains(sets[1].ChampStat, s => s.Athlete.Name == swapped.Item1 && s.Stat.Champion == swapped.Item2);
        Assert.Equal(1, match.Competition.GetMatchResult(match.Winner).Win);
        // The opponent's draft model learned from the sets.
        var last = sets[^1];
        PickInfo Pick(AthleteMatchStat s) => new PickInfo(new AthleteCache(s.Athlete), PlayerHost.Config.Game.GetChampionIndex(s.Stat.Champion));
        var blue = last.ChampStat.Where(s => last.BluePick.Contains(s.Stat.Champion)).Select(Pick).ToList();
        var red = last.ChampStat.Where(s => last.RedPick.Contains(s.Stat.Champion)).Select(Pick).ToList();
        Assert.NotEqual(0f, ((Banpick.IModel)Store.Global.GetNetwork(them.ID)).Predict(blue, red, default, default));

        // The standings, then the day moves on, the career is saved and InGameScene loads.
        Until(() => handler.FinalResult.gameObject.activeSelf);
        var day = match.Date.Day;
        PlayerHost.Execute("MatchRankBoard.Close");
        PlayerHost.Execute("MatchRankBoard.Close");
        Until(() => SceneManager.GetActiveScene().name == "InGameScene");
        Assert.Equal(day + 1, Store.Global.Get<TodayData>(0).Time.Day);
        var saved = new Store(PlayerHost.Config, "slot_match.tfm", new RandomWrapper(1));
        Assert.Equal(Store.Global.Get<TodayData>(0).Time.Day, saved.Get<TodayData>(0).Time.Day);
        Assert.True(saved.Get<MatchSchedule>(match.ID).IsPlaying);
    }
}
