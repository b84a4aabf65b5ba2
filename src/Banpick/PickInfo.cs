using System;
using System.Collections.Generic;
using System.Linq;

namespace Banpick
{
    /// <summary>A champion given to an athlete in a draft.</summary>
    public class PickInfo
    {
        public readonly AthleteCache Cache;
        public readonly int ChampIndex;

        public PickInfo(AthleteCache cache, int champIndex)
        {
            Cache = cache;
            ChampIndex = champIndex;
        }

        public Athlete Athlete => Cache.Athlete;

        public ChampionInfo Champ => Store.Global.Config.Game.GetChampion(ChampIndex);
    }

    /// <summary>
    /// An athlete's numbers as a draft reads them, taken once: attack, defence and the stat
    /// total with each champion.
    /// </summary>
    public class AthleteCache
    {
        public readonly Athlete Athlete;
        public readonly int Attack;
        public readonly int Defence;
        readonly Dictionary<int, float> StatSums = new Dictionary<int, float>();

        public AthleteCache(Athlete athlete)
        {
            Athlete = athlete;
            Attack = athlete.Attack;
            Defence = athlete.Defence;
        }

        public float GetStatSum(int champIndex)
        {
            if (!StatSums.TryGetValue(champIndex, out var sum))
            {
                sum = Attack + Defence + Athlete.GetExp(champIndex);
                StatSums.Add(champIndex, sum);
            }
            return sum;
        }
    }

    /// <summary>The turn order of each ban/pick rule.</summary>
    public static class BanpickUtil
    {
        // B/R: whose turn; b/p: ban or pick. Rule 0 is 2v2, 1 is 3v3, 2 is 4v4 with a small
        // champion pool, 3 is 4v4.
        static readonly string[] Orders =
        {
            "Bb Rb Bp Rp Rp Bp",
            "Bb Rb Bb Rb Bp Rp Rp Bp Bp Rp",
            "Bb Rb Bb Rb Bp Rp Rp Bp Bp Rp Rp Bp",
            "Bb Rb Bb Rb Bp Rp Rp Bp Rb Bb Rp Bp Bp Rp",
        };

        static readonly List<(TeamType, int, bool)>[] Turns = Orders.Select(Parse).ToArray();

        static List<(TeamType, int, bool)> Parse(string orders)
        {
            var order = orders.Split(' ');
            var turns = new List<(TeamType, int, bool)>();
            for (int i = 0; i < order.Length; i++)
                turns.Add((order[i][0] == 'B' ? TeamType.Blue : TeamType.Red, order.Length - i, order[i][1] == 'p'));
            turns.Add((TeamType.Blue, 0, false));
            return turns;
        }

        /// <summary>
        /// Entry i is the turn after i moves: whose it is, how many moves are left, and whether
        /// it is a pick. The last entry has no moves left.
        /// </summary>
        public static List<(TeamType, int, bool)> GetTurns(int rule)
        {
            return Turns[Math.Clamp(rule, 0, Turns.Length - 1)];
        }
    }
}
