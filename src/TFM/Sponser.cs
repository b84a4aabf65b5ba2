using System;
using System.Collections.Generic;

namespace TFM
{
    public enum SponserState
    {
        None,
        Succeed,
        Failed,
    }

    /// <summary>
    /// A team's record this season, which sponsor conditions are checked against.
    /// </summary>
    [Serializable]
    public class ConditionStat
    {
        public bool LeagueEnd;
        public int Rank;
        public int Win;
        public int Lose;
        public int WinSet;
        public int LoseSet;
        public int NowWinStreak;
        public int NowLoseStreak;
        public int Game;
        public int Kill;
        public int Death;
        public Dictionary<string, int> Picks = new Dictionary<string, int>();

        public void ApplyMatch(int winSet, int loseSet)
        {
            if (winSet > loseSet)
            {
                this.Win++;
                this.NowWinStreak++;
                this.NowLoseStreak = 0;
            }
            else
            {
                this.Lose++;
                this.NowLoseStreak++;
                this.NowWinStreak = 0;
            }
            this.WinSet += winSet;
            this.LoseSet += loseSet;
        }

        public void ApplyGame(int kill, int death, List<string> pick)
        {
            this.Game++;
            this.Kill += kill;
            this.Death += death;
            foreach (var p in pick)
            {
                this.Picks[p] = this.Picks.TryGetValue(p, out var count) ? count + 1 : 1;
            }
        }
    }

    /// <summary>
    /// What a sponsor asks of the team this season: the condition of config key Key with the
    /// target Value. Keys: win, win_streak, set_diff, kill and kda (kills per death) ask for at
    /// least Value before the league ends; rank asks for a final rank of Value or better.
    /// </summary>
    [Serializable]
    public class SponserCondition
    {
        public string Key;
        public int Value;

        // Succeed or Failed once the team's ConditionStat decides it, None until then.
        public SponserState State(int teamID)
        {
            var stat = Store.Global.Get<TodayData>(teamID).NowSeasonStat;
            if (this.Key == "rank")
            {
                return !stat.LeagueEnd ? SponserState.None : stat.Rank <= this.Value ? SponserState.Succeed : SponserState.Failed;
            }
            int value = this.Key switch
            {
                "win" => stat.Win,
                "win_streak" => stat.NowWinStreak,
                "set_diff" => stat.WinSet - stat.LoseSet,
                "kill" => stat.Kill,
                _ => stat.Kill / Math.Max(1, stat.Death),
            };
            return value >= this.Value ? SponserState.Succeed : stat.LeagueEnd ? SponserState.Failed : SponserState.None;
        }
    }

    /// <summary>
    /// A sponsor's offer: gold, materials and maybe an item, paid when its condition succeeds.
    /// </summary>
    [Serializable]
    public class Sponser
    {
        public string Name;
        public int Income;
        public int[] Materials = new int[4];
        public SponserItem Item;
        public SponserCondition Condition;
        public SponserState State;

        // level: 2 hard, 1 normal, 0 easy. The pay comes from the ranges of the player's league and
        // grows by half for each level; a hard sponsor adds one of its items.
        public static Sponser Generate(Config config, string key, string conditionKey, int level)
        {
            var rand = new UnityRandom();
            var league = Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex).Participating.Info;
            var leagueConfig = config.GetCompetitionConfigByLevel(league.Level) as LeagueConfig;
            var condition = leagueConfig.SponserCondition?.Find(c => c.Key == conditionKey) ?? config.Sponser.RewardData.Find(c => c.Key == conditionKey);
            var items = config.Sponser.Data.Find(d => d.Key == key).Items;
            var sponser = new Sponser
            {
                Name = key,
                Income = league.Sponser.RandomInt(rand) * (2 + level) / 2,
                Item = level == 2 && items?.Count > 0 ? items.RandomSelect(rand) : null,
                Condition = new SponserCondition { Key = conditionKey, Value = condition.GetInt(level) },
            };
            sponser.Materials[rand.Range(0, 4)] = leagueConfig.SponserMaterialRange.RandomInt(rand) * (2 + level) / 2;
            return sponser;
        }
    }
}
