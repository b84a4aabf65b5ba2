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
    /// target Value.
    /// </summary>
    [Serializable]
    public class SponserCondition
    {
        public string Key;
        public int Value;

        // Succeed or Failed once the team's ConditionStat decides it, None until then.
        public SponserState State(int teamID)
        {
            throw new NotImplementedException();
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

        // level: 2 hard, 1 normal, 0 easy.
        public static Sponser Generate(Config config, string key, string conditionKey, int level)
        {
            throw new NotImplementedException();
        }
    }
}
