using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How athletes grow: the experience tables of stats and champion levels, the daily growth by
/// potential and age, and what training gives.
/// </summary>
[CreateAssetMenu(fileName = "GrowthConfig", menuName = "Config/GrowthConfig")]
public class GrowthConfig : ScriptableObject {
	public ExpTable Stat = new ExpTable();
	public ExpTable Champ = new ExpTable();
	// Daily growth by potential (index), each by age.
	public List<AgeCurve> BaseGet = new List<AgeCurve>();
	// Experience per training point.
	public RangeInfo TrainingExp = new RangeInfo();

	/// <summary>The day's growth without training; below zero once the athlete declines.</summary>
	public int GetBaseExp(IRandomInterface rand, int age, int potential) {
		var value = BaseGet[Mathf.Clamp(potential, 0, BaseGet.Count - 1)].Get(age);
		return value <= 0 ? value : rand.Range(0, value + 1);
	}

	/// <summary>Training points turned into experience; young, promising athletes gain more.</summary>
	public int GetTrainingExp(IRandomInterface rand, int age, int potential, int point) {
		var bonus = Mathf.Max(0, BaseGet[Mathf.Clamp(potential, 0, BaseGet.Count - 1)].Get(age));
		return point * (TrainingExp.RandomInt(rand) + bonus);
	}
}

/// <summary>Levels by experience: Need[level] is the experience a level starts at.</summary>
[Serializable]
public class ExpTable {
	public List<int> Need = new List<int>();

	public int GetExp(int level) {
		if (level <= 0) {
			return 0;
		}
		if (level < Need.Count) {
			return Need[level];
		}
		// Past the table, each level costs what the last one did.
		var last = Need.Count - 1;
		var step = last > 0 ? Need[last] - Need[last - 1] : 1;
		return Need[last] + (level - last) * step;
	}

	public int GetStat(int exp) {
		var level = 0;
		while (GetExp(level + 1) <= exp) {
			level++;
		}
		return level;
	}
}

/// <summary>A value by age, from StartAge on; ages past the end keep the last value.</summary>
[Serializable]
public class AgeCurve {
	public int StartAge;
	public List<int> Values = new List<int>();

	public int Get(int age) {
		return Values.Count == 0 ? 0 : Values[Mathf.Clamp(age - StartAge, 0, Values.Count - 1)];
	}
}
