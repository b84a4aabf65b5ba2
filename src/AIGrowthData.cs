/*
 * Drives the growth of computer-controlled athletes. AdjustAthlete reads the difficulty and the
 * current season from the global store and turns them into a stat cap and an expected stat total.
 * It passes these to AdjustStat, which raises Attack or Defence more readily the further the
 * athlete trails that total. AdjustLimit reshapes the per-level caps held in StatMax and ExpMax,
 * and Adjust lifts one athlete toward a group's average.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[Serializable]
public class AIGrowthData : Savable
{
	/// <summary>
	/// AdjustLimit uses this as an index into the ten-entry arrays, so it must stay within 0 to 9.
	/// </summary>
	public int PlayerLevel = 0;

	public int[] StatMax = new int[] { 22, 26, 30, 34, 38, 46, 54, 62, 70, 75 };
	public int[] ExpMax = new int[] { 8, 11, 13, 16, 20, 24, 28, 32, 36, 40};

	public void AdjustLimit()
	{

		// Only at the top level is the last cap raised, and then to at least 95: 75 becomes
		// max(85, 95) = 95.
		if (PlayerLevel == StatMax.Length - 1)
		{
			StatMax[PlayerLevel] = Mathf.Max(StatMax[PlayerLevel] + 10, 95);
		}

		// Walks downward so each entry is averaged with the already updated entry above it. With
		// PlayerLevel 0, StatMax[0] becomes (26 + 22) / 2 = 24 and ExpMax[0] becomes (11 + 8) / 2
		// = 9.
		for (int i = Mathf.Min(StatMax.Length - 2, PlayerLevel); i >= 0; i--)
		{
			int next_stat = StatMax[i + 1];
			int next_exp = ExpMax[i + 1];

			StatMax[i] = (next_stat + StatMax[i]) / 2;
			ExpMax[i] = (next_exp + ExpMax[i]) / 2;
		}


	}

	void AdjustStat(IRandomInterface rand, int level, int statSumEver, Athlete athlete, int statMax)
	{

		int stats = athlete.Attack + athlete.Defence;
		// 中盤以降のレベル
		if (level >= 4)
		{
			// From level 4 on, an athlete far behind the expected total catches up without a roll:
			// more than 7 behind gains two points, and more than 4 behind gains one.
			if (stats < (statSumEver - 7))
			{
				AddStat(rand, athlete, statMax);
				AddStat(rand, athlete, statMax);
				return;
			}
			else if (stats < (statSumEver - 4))
			{
				AddStat(rand, athlete, statMax);
				return;
			}
		}

		// The base chance per call is 10%. It becomes 30% when the athlete is more than 2 behind,
		// 5% when more than 2 ahead, and 2.5% when more than 4 ahead.
		float chance = 0.1f;
		if (stats < (statSumEver - 2))
		{
			chance *= 3f;
		}
		else if (stats > (statSumEver + 4))
		{
			chance *= 0.25f;
		}
		else if (stats > (statSumEver + 2))
		{
			chance *= 0.5f;
		}

		if (rand.Range(0f, 1f) > chance)
			return;

		AddStat(rand, athlete, statMax);
	}

	/// <summary>
	/// Follows the same pattern for the four experience slots. Catch-up compares BestExp, the
	/// chance tiers compare StatSum, and the roll uses UnityEngine.Random rather than a passed
	/// generator.
	/// </summary>
	void AdjustExp(int level, int expSumEver, Athlete athlete, int expMax)
	{
		if (level >= 4)
		{
			if (athlete.BestExp < (expSumEver - 5))
			{
				AddExp(athlete, expMax);
				AddExp(athlete, expMax);
				return;
			}
			else if (athlete.BestExp < (expSumEver - 3))
			{
				AddExp(athlete, expMax);
				return;
			}
		}

		float chance = 0.1f;
		if (athlete.StatSum < (expSumEver - 1))
		{
			chance *= 5f;
		}
		else if (athlete.StatSum > (expSumEver + 4))
		{
			chance *= 0.25f;
		}
		else if (athlete.StatSum > (expSumEver + 2))
		{
			chance *= 0.5f;
		}

		if (UnityEngine.Random.Range(0f, 1f) > chance)
			return;

		AddExp(athlete, expMax);

	}


	public void AdjustAthlete(IRandomInterface rand, int level, Athlete athlete)
    {
        if (athlete.Team == null)
            return;

        var gamePlusData = Store.Global.Get<GamePlusData>();
        // A missing GamePlusData falls back to difficulty value 0.
        var difficulty = (GameDifficulty)(gamePlusData == null ? 0 : (int)gamePlusData.Difficulty);

        var statMax = StatMax[level] + Store.Global.Config.Difficulty.GetLimit(difficulty);
        var expMax = ExpMax[level];

        TodayData today = Store.Global.Get<TodayData>();
        // Each season past the second after the first season adds one to the expected total,
        // capped at 6; five seasons in gives 3.
        int yearDrift = Mathf.Clamp(today.Time.Season - TodayData.FirstSeason - 2, 0, 6);

        var statSumEver = today.StatLevel + yearDrift + Store.Global.Config.Difficulty.GetRelative(difficulty, level);

        AdjustStat(rand, level, statSumEver, athlete, statMax);
    }

	/// <summary>
	/// A stat is eligible only while it is below the shared cap plus that athlete's own adjustment.
	/// If both stats are capped, nothing changes.
	/// </summary>
	void AddStat(IRandomInterface rand, Athlete athlete, int statMax)
	{
		var candidate = new List<int>();

		if (athlete.Attack < (statMax + athlete.LimitAdjust.Attack))
		{
			candidate.Add(0);
		}
		if (athlete.Defence < (statMax + athlete.LimitAdjust.Defence))
		{
			candidate.Add(1);
		}

		if (candidate.Count == 0)
			return;
		var selected = candidate.RandomSelect(rand);
		if (selected == 0)
		{
			athlete.AddAttack(1);
		}
		else
		{
			athlete.AddDefence(1);
		}

	}

	void AddExp(Athlete athlete, int expMax)
	{
		var candidate = new List<int>();
		for (int i = 0; i < 4; i++)
		{
			if (athlete.GetExp(i) < (expMax + athlete.LimitAdjust.Exps[i]))
			{
				candidate.Add(i);
			}
		}

		if (candidate.Count == 0)
			return;
		// Draws with a fresh UnityRandom instead of a caller-supplied generator.
		var selected = candidate.RandomSelect(new UnityRandom());

		athlete.AddExp(selected, 1);
	}

	public void Adjust(IRandomInterface rand, Athlete athlete, List<Athlete> others)
	{
		int atk = others.Sum(o => o.Attack) / Mathf.Max(1, others.Count);
		int def = others.Sum(o => o.Defence) / Mathf.Max(1, others.Count);

		// Only shortfalls count, never surpluses, and their sum is split at random between the two
		// stats. A deficit of 5 with a roll of 0.42 gives 2 Attack and 3 Defence. An empty list
		// averages to 0 because of the Max(1, ...) divisor.
		int deficit = Mathf.Max(0, atk - athlete.Attack) + Mathf.Max(0, def - athlete.Defence);

        int atkpoint = Mathf.RoundToInt(deficit * rand.Range(0f, 1f));
        int defpoint = deficit - atkpoint;

		athlete.AddAttack(atkpoint);
		athlete.AddDefence(defpoint);

	}
}
