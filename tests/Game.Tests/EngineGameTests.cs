using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class EngineGameTests
{
    readonly ITestOutputHelper Out;
    public EngineGameTests(ITestOutputHelper o) { Out = o; EngineLoop.Reset(); }

    static string DataDir
    {
        get
        {
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "002_Banpick", "data"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "002_Banpick", "data");
        }
    }

    static Config Career(int seed)
    {
        var dir = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Application.SetPersistentDataPath(dir);
        FileHandler.PersistentDataPath = dir;
        var config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(Path.Combine(DataDir, "Config.json")));
        if (!NetworkHandler.Instance) new GameObject("Net").AddComponent<NetworkHandler>();
        var rand = new RandomWrapper(seed);
        Store.Global = new Store(config, "slot.tfm", rand, false);
        GameData.CreateNewGame(new TeamInfo { NameKey = "Us" }, "Coach", 0, config, config.Hair, rand);
        return config;
    }

    static Config Bare()
    {
        var config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(Path.Combine(DataDir, "Config.json")));
        Store.Global = new Store(config, "", new RandomWrapper(1), false);
        return config;
    }

    static Athlete MakeAthlete(int stat, params string[] champs) => new Athlete(false, new AthleteStat
    {
        Attack = ExpValue.ByStatValue(stat),
        Defence = ExpValue.ByStatValue(stat),
        Exp = champs.Select(c => new ChampionExp(c, ExpValue.ByChampValue(4))).ToList()
    }, new RandomWrapper(2)) { Properties = new List<AthleteProperty>() };

    [Fact]
    public void Scratch()
    {
        var config = Bare();
        for (int i = 0; i < 9; i++)
        {
            var game = new Game(2, 1, 2, config.Game, null, null, new RandomWrapper(i), false);
            var champs = config.Game.Champions.Skip(i * 4).Take(4).ToList();
            var b = new[] { MakeAthlete(11), MakeAthlete(11) };
            var r = new[] { MakeAthlete(11), MakeAthlete(11) };
            game.AddChampion(champs[0].Name, TeamType.Blue, b[0]);
            game.AddChampion(champs[1].Name, TeamType.Blue, b[1]);
            game.AddChampion(champs[2].Name, TeamType.Red, r[0]);
            game.AddChampion(champs[3].Name, TeamType.Red, r[1]);
            var q = GameRunner.RunGame(game);
            GameFrameData f = null;
            var frames = 0;
            while (f == null || !f.IsEnd) { if (q.TryDequeue(out f)) { frames++; if (i == 1 && frames % 30 == 0 && frames < 400) Out.WriteLine(frames + " " + string.Join(" | ", f.Entities.Select(e => $"{e.Name} {e.X},{e.Y} {e.Hp} {e.Action}"))); } }
            Out.WriteLine($"{string.Join(",", champs.Select(c => c.Name))} frames {frames} {f.BlueScore}:{f.RedScore} win {f.Winner} " + string.Join(" ", f.Entities.Select(e => $"{e.Name}:{e.Kill}/{e.Death}/{e.Assist} d{e.Dealing}")) + " P" + string.Join(",", game.Champions.Select(c => c.Power + "/" + c.Guard)));
        }
    }
}
