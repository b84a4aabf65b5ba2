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
public class DataTests
{
    static string DataDir
    {
        get
        {
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "002_Banpick", "data")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "002_Banpick", "data");
        }
    }

    static Config LoadConfig() => JsonConvert.DeserializeObject<Config>(File.ReadAllText(Path.Combine(DataDir, "Config.json")));

    [Fact]
    public void ShippedConfigHasWhatTheJobsRead()
    {
        var config = LoadConfig();
        var game = config.Game;
        Assert.Equal(40, game.Champions.Count);
        Assert.True(game.GetChampionsByPatch(1).Count >= 14);
        Assert.All(game.Champions, c => Assert.True(c.GetAction("BaseAttack") && c.GetAction("Skill")));
        Assert.IsType<ActionSwitch>(game.GetChampionByName("Werewolf").GetAction("BaseAttack"));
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
    }
}
