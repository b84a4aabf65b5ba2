using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Banpick;
using Banpick.ML;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DataTests : IDisposable
{
    public void Dispose() => Steamworks.SteamClient.Shutdown();

    static string DataDir
    {
        get
        {
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "data")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "data");
        }
    }

    static Config LoadConfig() => JsonConvert.DeserializeObject<Config>(File.ReadAllText(Path.Combine(DataDir, "Config.json")));

    public DataTests()
    {
        EngineLoop.Reset();
        var dir = PlayerTests.TempDir();
        Application.SetPersistentDataPath(dir);
        FileHandler.PersistentDataPath = dir;
        Store.Global = null;
    }

    // A store on the shipped config with no career, for the draft classes (they read the config through it).
    static Config BareStore()
    {
        var config = LoadConfig();
        Store.Global = new Store(config, "", new RandomWrapper(1), false);
        return config;
    }

    static Athlete MakeAthlete(int attack, int defence, params (string, int)[] champs) => new Athlete(false, new AthleteStat
    {
        Attack = ExpValue.ByStatValue(attack),
        Defence = ExpValue.ByStatValue(defence),
        Exp = champs.Select(c => new ChampionExp(c.Item1, ExpValue.ByChampValue(c.Item2))).ToList()
    }, new RandomWrapper(2));

    // The platform object the scenes hold: SDK.Instance (cloud files) and NetworkHandler.Instance.
    static void Platform()
    {
        SDK.Instance = null;
        var go = new GameObject("Platform");
        go.AddComponent<SteamworksHandler>();
        go.AddComponent<SteamMatchmakingHandler>();
        go.AddComponent<GogGalaxyManager>();
        go.AddComponent<NetworkHandler>();
        EngineLoop.Frame();
    }

    [Fact]
    public void StoreSavesLoadsQueriesAndFallsBackToBackup()
    {
        Application.SetStreamingAssetsPath(DataDir);
        Platform();
        var config = LoadConfig();
        // A fresh slot (no file) starts without failing and holds the records every career has.
        var store = new Store(config, "slot.tfm", new RandomWrapper(1));
        Assert.Same(store, Store.Global);
        Assert.Equal(1, store.Count<BanpickModeData>());
        GameData.CreateNewGame(new TeamInfo { NameKey = "team.t3", Symbol = 3 }, "Coach", 1, config, config.Hair, new RandomWrapper(2));
        var athlete = store.Get<TeamInfo>(0).Athletes[0];
        I18n.Info.Table.ChangeName(athlete.Name, "Hero");
        var athletes = store.Count<Athlete>();
        store.SaveFile();

        // Queries see the records; a deleted slot is reused by AddFirst.
        var teams = store.Count<TeamInfo>();
        Assert.Equal(teams - 1, store.Count<TeamInfo>(t => t.NameKey != "team.t3"));
        Assert.Equal(new[] { store.Get<TeamInfo>(0) }, store.Query<TeamInfo>(t => t.NameKey == "team.t3"));
        Assert.Same(store.Get<Athlete>(3), store.QuerySingle<Athlete>(a => a.ID == 3));
        var gone = store.Get<Athlete>(5);
        store.Delete(gone);
        var fresh = MakeAthlete(10, 10);
        store.AddFirst(fresh);
        Assert.Equal(5, fresh.ID);
        Assert.Same(fresh, store.Get<Athlete>(5));
        Assert.Equal(athletes, store.Count<Athlete>());
        // A slot that Set padded is empty, not deleted: AddFirst passes it by.
        store.Set(athletes + 1, MakeAthlete(10, 10));
        store.AddFirst(MakeAthlete(10, 10));
        Assert.Equal(athletes + 3, store.Count<Athlete>());

        // The slot is broken: the store loads the _backup copy written with it, renames included.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "slot.tfm"), new byte[] { 1, 2, 3 });
        I18n.Info.Table.SetRenames(new Dictionary<string, string>());
        Store.Global = null;
        var loaded = new Store(config, "slot.tfm", new RandomWrapper(3));
        Assert.Same(loaded, Store.Global);
        Assert.Equal("team.t3", loaded.Get<TeamInfo>(0).NameKey);
        Assert.Equal(athletes, loaded.Count<Athlete>());
        Assert.Equal(teams, loaded.Query<TeamInfo>(t => t.Athletes.Count >= 4).Count);
        Assert.Equal("Hero", I18n.Info.Table.Get(loaded.Get<TeamInfo>(0).Athletes[0].Name));
        Assert.Equal(store.Get<TodayData>(0).Patch, loaded.Get<TodayData>(0).Patch);
        Assert.Equal("team.t3", Store.ReadPreview("slot.tfm").Name);

        // A save is read back only as the game's own types: a record of another type is not built.
        loaded.Add(new ForeignRecord());
        loaded.SaveFile("foreign.tfm");
        Assert.Throws<System.Runtime.Serialization.SerializationException>(() => Store.Read("foreign.tfm"));
    }

    [Serializable]
    class ForeignRecord : Savable { }

    [Fact]
    public void I18nTableFillsSlotsFromParametersKeysAndNames()
    {
        var table = I18nTable.FromJson(@"{""news"":{""start"":""{coach} leads {name} ({missing})"",""ref"":""see {news.word}"",""word"":""Word""},
            ""team"":{""t0"":""River Foxes""},""credit"":[{""contents"":[""a"",""b"",""c""]}],""names"":[""KaVel"",""Rono""]}");
        var param = new Dictionary<string, string> { { "coach", "`1" }, { "name", "team.t0" } };
        // A parameter that is a key or a name token is translated; an unknown slot stays as it is.
        Assert.Equal("Rono leads River Foxes ({missing})", table.Get("news.start", param));
        // A slot with no parameter takes the text of the key it names.
        Assert.Equal("see Word", table.Get("news.ref"));
        Assert.Equal("no.such.key", table.Get("no.such.key"));
        // A label's text that is no key is taken as the raw text.
        Assert.Equal("Kavel is here", new I18nString("{who} is here", table, false).Build(new Dictionary<string, string> { { "who", "Kavel" } }));
        Assert.Equal(3, table.GetSize("credit[0].contents"));
        Assert.Equal("b", table.Get("credit[0].contents[1]"));
        table.ChangeName("`0", "Renamed");
        Assert.Equal("Renamed", table.Get("`0"));
        table.SetRenames(new Dictionary<string, string>());
        Assert.Equal("KaVel", table.Get("`0"));
    }

    // A career's champion order by its New Game+ choice, and the first patch that opens enough champions.
    [Fact]
    public void PatchOrderDealsTheEntryPatchesAndStartPatchWaitsForEnoughChampions()
    {
        var config = BareStore();
        var game = config.Game;
        var classic = game.Champions.Select(c => c.Patch).ToList();
        List<int> Order(ChampionPatchType type)
        {
            new PatchOrderData().InitPatchOrder(null, new GamePlusData { Champion = type }, game, new RandomWrapper(9));
            return game.Champions.Select((c, i) => game.GetEntryPatch(i)).ToList();
        }
        Assert.Equal(classic, Order(ChampionPatchType.Classic));
        var random = Order(ChampionPatchType.Random);
        Assert.NotEqual(classic, random);
        Assert.Equal(classic.OrderBy(p => p), random.OrderBy(p => p));
        // Evenly: the first patch's sixteen slots go three or four to each category.
        Order(ChampionPatchType.RandomEvenly);
        Assert.All(game.GetChampionsByPatch(1).GroupBy(c => c.Category), g => Assert.InRange(g.Count(), 3, 4));
        Assert.All(Order(ChampionPatchType.Total), p => Assert.Equal(0, p));

        Order(ChampionPatchType.Classic);
        Store.Global.Add(new BanpickModeData());
        var mode = Store.Global.Get<BanpickModeData>(0);
        Assert.Equal(1, mode.StartPatch(4));
        mode.Mode = FearlessMode.Hard;
        mode.ApplyRound = 2;
        // 4v4: 8 picks and 4 bans a set, and the 16 picks of the two sets before are barred.
        Assert.Equal(28, mode.MinimumChampionCount(4));
        var start = mode.StartPatch(4);
        Assert.True(game.GetChampionsByPatch(start).Count >= 28 && game.GetChampionsByPatch(start - 1).Count < 28);
    }

    [Fact]
    public void MonteBanPickAndMtcsRecommendLegalMoves()
    {
        var config = BareStore();
        var rand = new RandomWrapper(3);
        var pool = config.Game.GetChampionsByPatch(1);
        var engines = new IBanPick[]
        {
            new MonteBanPick(new MultiNetwork(), config.Game, 1, new RandomWrapper(4), 0, 200),
            new MtcsBanPick(new PredictionModel(), config.Game, 1, new RandomWrapper(5), new List<int>(), new List<int>(), 0, 0.4f, 200),
        };
        foreach (var engine in engines)
        {
            for (var i = 0; i < 2; i++)
            {
                engine.Add(MakeAthlete(20, 20, (pool[i].Name, 5)), TeamType.Blue);
                engine.Add(MakeAthlete(20, 20, (pool[i + 2].Name, 5)), TeamType.Red);
            }
            // Blue may not pick the first eight champions of the pool (a fearless rule).
            foreach (var barred in pool.Take(8))
                engine.BlueBan(barred);
            var banned = new List<ChampionInfo>();
            foreach (var team in new[] { TeamType.Blue, TeamType.Red })
            {
                var ban = engine.RecommendBan(team, false, -1, false);
                Assert.Contains(ban, pool);
                Assert.DoesNotContain(ban, banned);
                engine.Ban(ban);
                banned.Add(ban);
            }
            var pick = engine.RecommendPick(TeamType.Blue, false, -1, false);
            Assert.Contains(pick, pool.Skip(8));
            Assert.DoesNotContain(pick, banned);
        }
    }

    // Job 8: the AI's pick is its own side's best by its model: the champion it lost 0:10 with
    // (beside the one it has) is its worst, which it takes only in a match it plays to lose (rev).
    [Fact]
    public void AiTakesItsOwnBestMoveAndItsWorstToLose()
    {
        var config = BareStore();
        var pool = config.Game.GetChampionsByPatch(1);
        var network = new MultiNetwork();
        var athletes = Enumerable.Range(0, 4).Select(_ => MakeAthlete(20, 20)).ToList();
        PickInfo Pick(int athlete, int champ) => new PickInfo(new AthleteCache(athletes[athlete]), config.Game.GetChampionIndex(pool[champ].Name));
        network.Fit(new List<PickInfo> { Pick(0, 0), Pick(1, 1) }, new List<PickInfo> { Pick(2, 2), Pick(3, 3) }, 0, 10, default, default);
        string LastPick(bool rev)
        {
            var engine = new MonteBanPick(network, config.Game, 1, new RandomWrapper(4), 0, 500);
            for (var i = 0; i < 2; i++)
            {
                engine.Add(athletes[i], TeamType.Blue);
                engine.Add(athletes[i + 2], TeamType.Red);
            }
            // Rule 0 (Bb Rb Bp Rp Rp Bp) up to blue's last pick.
            engine.Ban(pool[4]);
            engine.Ban(pool[5]);
            engine.Pick(pool[0], TeamType.Blue, athletes[0]);
            engine.Pick(pool[2], TeamType.Red, athletes[2]);
            engine.Pick(pool[3], TeamType.Red, athletes[3]);
            return GameRunner.RunBanpick(engine, TeamType.Blue, true, rev).Result;
        }
        Assert.NotEqual(pool[1].Name, LastPick(false));
        Assert.Equal(pool[1].Name, LastPick(true));
    }

    [Fact]
    public void GetBestGivesEachAthleteTheChampionItKnows()
    {
        var config = BareStore();
        var engine = new MonteBanPick(new Network(), config.Game, 1, new RandomWrapper(6), 0, 10);
        var archerPlayer = MakeAthlete(20, 20, ("Archer", 12));
        var knightPlayer = MakeAthlete(20, 20, ("Knight", 12));
        engine.Add(archerPlayer, TeamType.Blue);
        engine.Add(knightPlayer, TeamType.Blue);
        engine.Pick(config.Game.GetChampionByName("Knight"), TeamType.Blue, archerPlayer);
        engine.Pick(config.Game.GetChampionByName("Archer"), TeamType.Blue, knightPlayer);
        var best = engine.GetBest(TeamType.Blue);
        Assert.Equal("Archer", best.Single(p => p.Athlete == archerPlayer).Champ.Name);
        Assert.Equal("Knight", best.Single(p => p.Athlete == knightPlayer).Champ.Name);
    }

    static (List<PickInfo>, List<PickInfo>) Draft(Config config, int blueStat, int redStat, params string[] champs)
    {
        var blue = champs.Take(2).Select(c => new PickInfo(new AthleteCache(MakeAthlete(blueStat, blueStat, (c, 5))), config.Game.GetChampionIndex(c))).ToList();
        var red = champs.Skip(2).Select(c => new PickInfo(new AthleteCache(MakeAthlete(redStat, redStat, (c, 5))), config.Game.GetChampionIndex(c))).ToList();
        return (blue, red);
    }

    [Fact]
    public void PredictionModelLoadsShippedFilesAndLearns()
    {
        var config = BareStore();
        byte[] Read(int n) => File.ReadAllBytes(Path.Combine(DataDir, $"Model{n}.json"));
        PredictionModel.SetRawData(Read(2), Read(3), Read(4));
        var model = new PredictionModel();
        var (blue, red) = Draft(config, 40, 20, "Knight", "Cleric", "Archer", "Wizard");
        var strategy = new Strategy();
        var before = model.Predict(blue, red, strategy, strategy);
        // The stronger side is favoured before any game is seen.
        Assert.InRange(before, 0.5f, 1f);
        model.Fit(blue, red, 0, 3, strategy, strategy);
        Assert.True(model.Predict(blue, red, strategy, strategy) < before);
        // A new model starts again from the loaded weights.
        Assert.Equal(before, new PredictionModel().Predict(blue, red, strategy, strategy), 4);
    }

    [Fact]
    public void ShippedConfigHasWhatTheJobsRead()
    {
        var config = LoadConfig();
        var game = config.Game;
        Assert.Equal(40, game.Champions.Count);
        Assert.True(game.GetChampionsByPatch(1).Count >= 14);
        Assert.All(game.Champions, c => Assert.True(c.GetAction<Action>("BaseAttack") && c.GetAction("Skill")));
        Assert.IsType<ActionSwitch>(game.GetChampionByName("Werewolf").GetAction<Action>("BaseAttack"));
        Assert.NotNull(game.GetChampionByName("Ogre"));
        for (var level = 1; level <= 5; level++)
        {
            var competition = config.GetCompetitionConfigByLevel(level);
            Assert.True(competition.Teams.Count >= 10);
            // Teams share the one game, difficulty, hair and trait configs (references in the data).
            Assert.All(competition.Teams, t => Assert.Same(game, t.Config));
            Assert.All(competition.Teams, t => Assert.NotNull(t.Difficulty ?? (object) t.Hair ?? t.Properties));
        }
        Assert.Equal(16, config.Worlds.Teams.Count);
        Assert.Same(config.Amateur.Teams[0].Properties, config.Recruits[0].Properties);
        Assert.Same(config.Upgrades[0], config.AIPlayConfig.UpradeOrder[0]);
        Assert.Contains(config.Upgrades, u => u.Pre.Count > 0 && u.Pre.All(config.Upgrades.Contains));
        Assert.Equal(4, config.Items.Count);
        Assert.IsType<ItemAttackConfig>(config.Items[0][1].Options[0].Data);
        Assert.Equal(5, config.Recruits.Count);
        Assert.True(config.Sponser.Data.Count >= 9);
        Assert.Equal(config.Hair.Hairs.Count, config.Hair.Hairs.Count(h => h != null));
        Assert.NotNull(config.GetEntityViewInfo("Knight"));
        // A property re-rolled for an athlete with no traits (the "null" property, no table row).
        config.Recruits[0].Properties.CreateProperty(new RandomWrapper(1), new List<AthleteProperty> { AthleteProperty.Create("null") });
    }

    // Job 8: the AI drafts a whole set with the career's network (as MatchHandler does through
    // GameRunner.RunBanpick), gives its picks to its athletes, and the network learns from the game.
    [Fact]
    public void Job8_AiDraftsASetAndLearnsFromIt()
    {
        Application.SetStreamingAssetsPath(DataDir);
        Platform();
        var config = LoadConfig();
        new Store(config, "ai.tfm", new RandomWrapper(1));
        GameData.CreateNewGame(new TeamInfo { NameKey = "team.t3", Symbol = 3 }, "Coach", 1, config, config.Hair, new RandomWrapper(2));
        var store = Store.Global;
        var today = store.Get<TodayData>(0);
        var blue = store.Get<TeamInfo>(0);
        var red = blue.Participating.Teams.First(t => t != blue);
        var network = Assert.IsType<MultiNetwork>(store.GetNetwork(red.ID));
        var engine = new MonteBanPick(network, config.Game, today.Patch, new RandomWrapper(3), today.BanpickRule, 300);
        var athletes = new Dictionary<TeamType, List<Athlete>>
        {
            [TeamType.Blue] = blue.Athletes.Take(today.PlayerCount).ToList(),
            [TeamType.Red] = red.Athletes.Take(today.PlayerCount).ToList(),
        };
        var picks = new Dictionary<TeamType, List<string>> { [TeamType.Blue] = new List<string>(), [TeamType.Red] = new List<string>() };
        foreach (var pair in athletes)
            pair.Value.ForEach(a => engine.Add(a, pair.Key));
        var pool = config.Game.GetChampionsByPatch(today.Patch).Select(c => c.Name).ToList();
        var turns = BanpickUtil.GetTurns(today.BanpickRule);
        for (var i = 0; turns[i].Item2 > 0; i++)
        {
            var (team, _, isPick) = turns[i];
            var name = GameRunner.RunBanpick(engine, team, isPick, false).Result;
            Assert.Contains(name, pool);
            pool.Remove(name);
            var champ = config.Game.GetChampionByName(name);
            if (isPick)
            {
                engine.Pick(champ, team, athletes[team][picks[team].Count]);
                picks[team].Add(name);
            }
            else
                engine.Ban(champ);
        }
        var best = engine.GetBest(TeamType.Red);
        Assert.Equal(athletes[TeamType.Red].OrderBy(a => a.ID), best.Select(p => p.Athlete).OrderBy(a => a.ID));
        Assert.Equal(picks[TeamType.Red].OrderBy(n => n), best.Select(p => p.Champ.Name).OrderBy(n => n));

        var game = new Game(today.PlayerCount, 1, 2, config.Game, blue, red, new RandomWrapper(4), false);
        for (var i = 0; i < today.PlayerCount; i++)
            game.AddChampion(picks[TeamType.Blue][i], TeamType.Blue, athletes[TeamType.Blue][i]);
        best.ForEach(p => game.AddChampion(p.Champ.Name, TeamType.Red, p.Athlete));
        List<PickInfo> Side(TeamType team) => game.FindChampions(c => c.Team == team).Select(c => new PickInfo(c.Athlete, c.InfoIndex)).ToList();
        var before = network.Predict(Side(TeamType.Blue), Side(TeamType.Red), game.BlueStrategy, game.RedStrategy);
        game.RedScore = 10;
        store.AdjustNetwork(red.ID, game, TeamType.Red);
        Assert.True(network.Predict(Side(TeamType.Blue), Side(TeamType.Red), game.BlueStrategy, game.RedStrategy) < before);

        // A champion learns the same from a set, whether its side played blue or red.
        var (knight, archer) = Draft(config, 20, 20, "Knight", "Cleric", "Archer");
        knight.RemoveAt(1);
        var (asBlue, asRed, none) = (new MultiNetwork(), new MultiNetwork(), new List<PickInfo>());
        asBlue.Fit(knight, archer, 10, 0, default, default);
        asRed.Fit(archer, knight, 0, 10, default, default);
        Assert.Equal(asBlue.Predict(knight, none, default, default), asRed.Predict(knight, none, default, default), 4);
    }

    // Job 4: the player starts at InGameScene; GameDataHandler opens the "RecentPlaying" slot (its
    // _backup copy, the slot being broken) and the scene shows the career.
    [Fact]
    public void Job4_ContinueOpensTheRecentSlotInGameScene()
    {
        PlayerTests.Boot();
        PlayerHost.Load("TitleScene");
        var config = PlayerHost.Config;
        FileHandler.SetPrefsString("RecentPlaying", "career.tfm");
        Store.Global = new Store(config, "career.tfm", RandomWrapper.Create(), false);
        GameData.CreateNewGame(new TeamInfo { NameKey = "team.t7", Symbol = 7 }, "Coach", 1, config, config.Hair, new RandomWrapper(2));
        var gold = Store.Global.Get<TodayData>(0).Gold;
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "career.tfm"), new byte[] { 0 });
        Store.Global = null;

        PlayerHost.Load("InGameScene");
        Assert.Equal("InGameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("team.t7", Store.Global.Get<TeamInfo>(0).NameKey);
        Assert.Equal(gold, Store.Global.Get<TodayData>(0).Gold);
        // The career's first day has no match: the screen offers the next day.
        var shown = PlayerHost.Execute("show");
        Assert.Contains(I18n.Info.Table.Get("menu.progress_empty"), shown);
        Assert.Contains(I18n.Info.Table.Get("in_game.navigate.next_day"), shown);
    }
}
