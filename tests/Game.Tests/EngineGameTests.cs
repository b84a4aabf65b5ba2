using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
        var dir = PlatformTests.TempDir();
        Application.SetPersistentDataPath(dir);
        FileHandler.PersistentDataPath = dir;
        PlayerHost.Boot();
        Store.Global = new Store(PlayerHost.Config, "", new RandomWrapper(1), false);
        return PlayerHost.Config;
    }

    static Athlete MakeAthlete(int stat) => new Athlete(false, new AthleteStat
    {
        Attack = ExpValue.ByStatValue(stat),
        Defence = ExpValue.ByStatValue(stat),
        Exp = new List<ChampionExp>()
    }, new RandomWrapper(2)) { Properties = new List<AthleteProperty>() };

    // Four a side: blue's champions and athletes, then red's.
    static Game MakeGame(Config config, int seed, string[] champions, int blueStat = 10, int redStat = 10, GameRule rule = null)
    {
        var game = new Game(4, 1, 2, config.Game, null, null, new RandomWrapper(seed), false, rule);
        for (int i = 0; i < 8; i++)
            game.AddChampion(champions[i], i < 4 ? TeamType.Blue : TeamType.Red, MakeAthlete(i < 4 ? blueStat : redStat));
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

[Collection("Engine")]
public class MatchJobTests : IDisposable
{
    public void Dispose() => Steamworks.SteamClient.Shutdown();

    static void Until(Func<bool> done, int frames = 40000)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            EngineLoop.Frame();
            if (i % 20 == 0) Thread.Sleep(1);
        }
        Assert.True(done());
    }

    // A new career as the new-game panel makes it, moved on to the player's first match day.
    static MatchSchedule CareerAtMatchDay()
    {
        PlayerTests.Boot();
        PlayerHost.Load("TitleScene");
        var rand = new RandomWrapper(7);
        FileHandler.SetPrefsString("RecentPlaying", "slot_match.tfm");
        Store.Global = new Store(PlayerHost.Config, "slot_match.tfm", rand, false);
        GameData.CreateNewGame(new TeamInfo { NameKey = "Us", Symbol = 3 }, "Coach", 0, PlayerHost.Config, PlayerHost.Config.Hair, rand);
        var today = Store.Global.Get<TodayData>(0);
        MatchSchedule Fixture() => Store.Global.QuerySingle<MatchSchedule>(m => (m.BlueTeam?.ID == 0 || m.RedTeam?.ID == 0)
            && m.Date.Season == today.Time.Season && m.Date.Day == today.Time.Day);
        while (Fixture() == null) TodayData.ToNext(rand);
        today.IsPlayTutorial = true;
        return Fixture();
    }

    [Fact]
    public void PlayerPlaysAMatchDayFromTheIntroToItsSavedResult()
    {
        var match = CareerAtMatchDay();
        Console.WriteLine($"blue {match.BlueTeam?.Name} {match.BlueTeam?.Symbol} red {match.RedTeam?.Name} {match.RedTeam?.Symbol}");
        try { Console.WriteLine(match.BlueTeam.Logo); Console.WriteLine(match.RedTeam.Logo); } catch (Exception e) { Console.WriteLine(e); }
        PlayerHost.Load("MatchScene");
        var handler = PlayerHost.Find<MatchHandler>();
        var log = new List<string>();
        while (!match.IsPlaying)
        {
            Until(() => handler.Phase == MatchPhase.Select);
            PlayerHost.Execute("press Y");
            var view = PlayerHost.Find<BanPickView>();
            Until(() => handler.Phase == MatchPhase.Ready || view && view.State != BanPickState.Wait);
            while (handler.Phase != MatchPhase.Ready)
            {
                Until(() => handler.Phase == MatchPhase.Ready || view.State != BanPickState.Wait);
                if (handler.Phase == MatchPhase.Ready) break;
                var slot = view.Slots.First(s => s.CanSelect());
                log.Add($"{handler.NowSet} {view.State} {slot.Info.Name}");
                PlayerHost.Execute($"BanPickView.Choose {slot.Info.Name}");
                Until(() => handler.Phase == MatchPhase.Ready || view.State != BanPickState.Wait && view.State != BanPickState.End || view.State == BanPickState.Wait && false, 5);
            }
            PlayerHost.Find<GameView>().PlaySpeed = 10;
            PlayerHost.Execute("press Y");
            Until(() => PlayerHost.Find<MatchResultPanel>());
            log.Add(PlayerHost.Execute("show"));
            PlayerHost.Execute("MatchResultPanel.Process");
            if (PlayerHost.Find<MatchRankBoard>()) PlayerHost.Execute("MatchRankBoard.Close");
        }
        Until(() => SceneManager.GetActiveScene().name == "InGameScene");
        Console.WriteLine(string.Join("\n", log));
    }
}
