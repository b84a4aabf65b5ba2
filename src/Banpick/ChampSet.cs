using System;
using System.Collections.Generic;
using System.Linq;

namespace Banpick
{
    /// <summary>
    /// One champion's weights in a linear network: its tier (its own strength, which scores a
    /// lone pick) and a weight per other champion, scaled by the athlete's attack and defence.
    /// </summary>
    [Serializable]
    public class ChampSet
    {
        const float Rate = 0.1f;

        public float Tier = 1;
        readonly Dictionary<string, float> Weights = new Dictionary<string, float>();

        static float Scale(int atk, int def)
        {
            return 1 + (atk + def) / 100f;
        }

        float Weight(string target)
        {
            return Weights.TryGetValue(target, out var weight) ? weight : 1;
        }

        public float Score(string target, int atk, int def)
        {
            return Weight(target) * Scale(atk, def);
        }

        /// <summary>The score with no partner: the tier and the mean of the weights.</summary>
        public float GetAllScore(int atk, int def)
        {
            return Tier + Weights.Values.DefaultIfEmpty(1).Average() * Scale(atk, def);
        }

        public void Adjust(float delta)
        {
            Tier += delta * Rate;
        }

        /// <summary>Moves one weight by its share of the total it was part of.</summary>
        public void Adjust(string target, int atk, int def, float total, float delta)
        {
            float share = total == 0 ? 1 : Weight(target) * Scale(atk, def) / total;
            Weights[target] = Weight(target) + delta * share * Rate;
        }
    }
}
