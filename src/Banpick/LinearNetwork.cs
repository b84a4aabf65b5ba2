/*
 * Scores a draft as a sum of learned per-champion terms, and adjusts those terms after a match.
 * Two dictionaries keyed by champion name each hold a ChampSet per champion. Allies scores a
 * champion with its teammates and Enemies scores it against opponents, both using the athlete's
 * attack and defence. Every lookup or adjustment first creates a missing entry, so reading a score
 * can also grow the tables. Adjust predicts both sides with GetWeightSum, then spreads each side's
 * error over tier terms and per-pair terms.
 */
using System;
using System.Collections.Generic;

namespace Banpick
{
    [Serializable]
    public class LinearNetwork : INetwork
    {
        /// <summary>
        /// Keyed by the scored champion's name. Its ChampSet scores that champion with each named
        /// teammate and also holds a tier term; together with Enemies it is the learned state
        /// serialized with the class.
        /// </summary>
        readonly Dictionary<string, ChampSet> Allies = new Dictionary<string, ChampSet>();
        /// <summary>
        /// Keyed by the scored champion's name. Its ChampSet scores that champion against each
        /// named opponent and holds that champion's enemy-side tier term.
        /// </summary>
        readonly Dictionary<string, ChampSet> Enemies = new Dictionary<string, ChampSet>();

        public override void CheckSoftReset()
        {

        }

        /// <summary>
        /// Positive when my side's score, which counts its pairs with the enemy, beats the enemy's
        /// score computed with the roles swapped.
        /// </summary>
        public override float GetWeightDiff(List<PickInfo> my, List<PickInfo> enemy)
        {
            float myScore = GetWeightSum(my, enemy);
            float enemyScore = GetWeightSum(enemy, my);

            return myScore - enemyScore;
        }

        /// <summary>
        /// Adds GetAllyScore over every ordered pair of distinct picks, so three picks give six
        /// terms: both (a,b) and (b,a). Pairs are told apart by reference, so a PickInfo object is
        /// never paired with itself. An empty list returns 0.
        /// </summary>
        public override float GetWeightSum(List<PickInfo> picked)
        {
            float score = 0;

            // A lone pick has no pairs, so its score comes from both of its ChampSets instead of
            // being zero.
            if(picked.Count == 1)
                return GetAllScore(picked[0]);

            foreach (PickInfo ally in picked)
                foreach (PickInfo target in picked)
                    if (ally != target)
                        score += GetAllyScore(ally, target);

            return score;
        }

        /// <summary>
        /// For each own pick, adds its score against every enemy pick and against every other own
        /// pick. Example: two allies against three enemies give 2*3 enemy terms plus 2 ally terms.
        /// </summary>
        public override float GetWeightSum(List<PickInfo> picked, List<PickInfo> enemyPicked)
        {
            float score = 0;

            // The whole-set score is used only when there is one pick and no enemies; a single
            // pick facing enemies is scored by its pair terms.
            if (picked.Count == 1 && enemyPicked.Count == 0)
                return GetAllScore(picked[0]);

            foreach (PickInfo ally in picked)
            {
                foreach (PickInfo enemy in enemyPicked)
                    score += GetEnemyScore(ally, enemy);

                foreach (PickInfo target in picked)
                    if (ally != target)
                        score += GetAllyScore(ally, target);
            }

            return score;
        }

        /// <summary>
        /// Creates both entries if missing, then adds the two ChampSets' GetAllScore values for
        /// this athlete's attack and defence.
        /// </summary>
        float GetAllScore(PickInfo pick)
        {
            if (Allies.ContainsKey(pick.Champ.Name) == false)
                Allies.Add(pick.Champ.Name, new ChampSet());

            if (Enemies.ContainsKey(pick.Champ.Name) == false)
                Enemies.Add(pick.Champ.Name, new ChampSet());

            int atk = pick.Athlete.Attack;
            int def = pick.Athlete.Defence;

            return Allies[pick.Champ.Name].GetAllScore(atk, def) + Enemies[pick.Champ.Name].GetAllScore(atk, def);
        }

        /// <summary>
        /// The ChampSet is found by the ally's name; the enemy's name is only the key passed into
        /// that ChampSet.
        /// </summary>
        float GetEnemyScore(PickInfo ally, PickInfo enemy)
        {
            if (Enemies.ContainsKey(ally.Champ.Name) == false)
                Enemies.Add(ally.Champ.Name, new ChampSet());

            return Enemies[ally.Champ.Name].Score(enemy.Champ.Name, ally.Athlete.Attack, ally.Athlete.Defence);
        }

        float GetAllyScore(PickInfo ally, PickInfo target)
        {
            if (Allies.ContainsKey(ally.Champ.Name) == false)
                Allies.Add(ally.Champ.Name, new ChampSet());

            return Allies[ally.Champ.Name].Score(target.Champ.Name, ally.Athlete.Attack, ally.Athlete.Defence);
        }

        /// <summary>
        /// Shifts the champion's ChampSet by delta with no target. Adjust uses this for the tier
        /// share of the error.
        /// </summary>
        void AdjustAlly(string allyName, float delta)
        {
            if (Allies.ContainsKey(allyName) == false)
                Allies.Add(allyName, new ChampSet());

            Allies[allyName].Adjust(delta);
        }

        /// <summary>
        /// Passes the pair's target name, the athlete's stats, the side's pair total and the pair
        /// share of the error on to the ChampSet.
        /// </summary>
        void AdjustAlly(string allyName, string targetName, int atk, int def, float total, float delta)
        {
            if (Allies.ContainsKey(allyName) == false)
                Allies.Add(allyName, new ChampSet());

            Allies[allyName].Adjust(targetName, atk, def, total, delta);
        }

        void AdjustEnemy(string allyName, string enemyName, int atk, int def, float total, float delta)
        {
            if (Enemies.ContainsKey(allyName) == false)
                Enemies.Add(allyName, new ChampSet());

            Enemies[allyName].Adjust(enemyName, atk, def, total, delta);
        }

        void AdjustEnemy(string enemyName, float delta)
        {
            if (Enemies.ContainsKey(enemyName) == false)
                Enemies.Add(enemyName, new ChampSet());

            Enemies[enemyName].Adjust(delta);
        }

        float GetAllyTier(PickInfo ally)
        {
            if (Allies.ContainsKey(ally.Champ.Name) == false)
                Allies.Add(ally.Champ.Name, new ChampSet());

            return Allies[ally.Champ.Name].Tier;
        }

        float GetEnemyTier(PickInfo enemy)
        {
            if (Enemies.ContainsKey(enemy.Champ.Name) == false)
                Enemies.Add(enemy.Champ.Name, new ChampSet());

            return Enemies[enemy.Champ.Name].Tier;
        }

        /// <summary>
        /// Adds my picks' tiers from Allies and the other side's tiers from Enemies, so both tables
        /// feed one side's tier sum.
        /// </summary>
        float GetTierSum(List<PickInfo> myPick, List<PickInfo> enemyPick)
        {
            float sum = 0;

            foreach(var mine in myPick)
                sum += GetAllyTier(mine);

            foreach(var enemy in enemyPick)
                sum += GetEnemyTier(enemy);

            return sum;
        }

        /// <summary>
        /// Learns from one finished match. blueScore and redScore are the observed scores; each side's
        /// error against the predicted sum is split into a tier part and a pair part.
        /// </summary>
        public override void Adjust(List<PickInfo> bluePick, List<PickInfo> redPick, int blueScore, int redScore)
        {
            // Both predictions and both tier sums are fixed from the weights as they stand before
            // any of the updates below.
            float blueSum = GetWeightSum(bluePick, redPick);
            float redSum = GetWeightSum(redPick, bluePick);

            float blueDiff = blueScore - blueSum;
            float redDiff = redScore - redSum;

            float blueTierSum = GetTierSum(bluePick, redPick);
            float redTierSum = GetTierSum(redPick, bluePick);

            // The tier share of the error is in proportion to the tier sum's part of the
            // prediction. Example: blueScore 14, blueSum 10 and blueTierSum 5 give blueDiff 4,
            // blueDelta 4*5/10 = 2 and a pair share blueAlly of 2.
            float blueDelta = blueDiff * (blueTierSum / blueSum);
            float redDelta = redDiff * (redTierSum / redSum);

            float blueAlly = blueDiff - blueDelta;
            float redAlly = redDiff - redDelta;


            foreach (PickInfo blue in bluePick)
            {
                // Each blue champion's ally tier moves by blue's tier share, and its enemy tier
                // moves by red's tier share.
                AdjustAlly(blue.Champ.Name, blueDelta);
                AdjustEnemy(blue.Champ.Name, redDelta);
            }

            // Red tiers are adjusted by the same tier portions as blue above.
            foreach (PickInfo red in redPick)
            {
                // Red champions take redDelta on their ally tier and blueDelta on their enemy
                // tier, mirroring the blue loop.
                AdjustAlly(red.Champ.Name, redDelta);
                AdjustEnemy(red.Champ.Name, blueDelta);
            }

            // Pair terms get the pair share blueAlly, with blueSum minus blueTierSum passed as the
            // pair part of the prediction. Each ordered pair is adjusted once, from the ally's
            // side.
            foreach (PickInfo ally in bluePick)
            {
                int atk = ally.Athlete.Attack;
                int def = ally.Athlete.Defence;

                foreach (PickInfo target in redPick)
                    AdjustEnemy(ally.Champ.Name, target.Champ.Name, atk, def, blueSum - blueTierSum, blueAlly);

                foreach (PickInfo target in bluePick)
                    if(ally != target)
                        AdjustAlly(ally.Champ.Name,  target.Champ.Name, atk, def, blueSum - blueTierSum, blueAlly);
            }

            // Same pair update for red, using red's sums and red's pair share.
            foreach (PickInfo ally in redPick)
            {
                int atk = ally.Athlete.Attack;
                int def = ally.Athlete.Defence;

                foreach (PickInfo target in bluePick)
                    AdjustEnemy(ally.Champ.Name, target.Champ.Name, atk, def, redSum - redTierSum, redAlly);

                foreach (PickInfo target in redPick)
                    if (ally != target)
                        AdjustAlly(ally.Champ.Name, target.Champ.Name, atk, def, redSum - redTierSum, redAlly);
            }
        }

        public override void SoftReset()
        {

        }

        /// <summary>
        /// Creates entries in both tables if they are missing, then returns the two tier terms
        /// added together.
        /// </summary>
        public override float GetTierValue(string champ)
        {
            if (Allies.ContainsKey(champ) == false)
                Allies.Add(champ, new ChampSet());

            if (Enemies.ContainsKey(champ) == false)
                Enemies.Add(champ, new ChampSet());

            return Allies[champ].Tier + Enemies[champ].Tier;
        }
    }
}
