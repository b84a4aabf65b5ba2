using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A New Game+ difficulty; the option buttons follow this order.</summary>
public enum GameDifficulty {
	Normal,
	Hard,
	Unfair,
}

/// <summary>
/// What each difficulty adds to AI teams: stat and champion points by team level, the AI's
/// growth limits and the traits its athletes are drawn from.
/// </summary>
[CreateAssetMenu(fileName = "DifficultySetting", menuName = "Config/DifficultySetting")]
public class DifficultySetting : ScriptableObject {
	public List<DifficultyValue> ByDifficulty = new List<DifficultyValue>();

	private DifficultyValue Get(GameDifficulty difficulty) {
		return ByDifficulty[Mathf.Clamp((int) difficulty, 0, ByDifficulty.Count - 1)];
	}

	public int GetStat(GameDifficulty difficulty, int level) {
		return At(Get(difficulty).Stat, level);
	}

	public int GetExp(GameDifficulty difficulty, int level) {
		return At(Get(difficulty).Exp, level);
	}

	public int GetLimit(GameDifficulty difficulty) {
		return Get(difficulty).Limit;
	}

	public int GetRelative(GameDifficulty difficulty, int level) {
		return At(Get(difficulty).Relative, level);
	}

	public PropertyConfig GetProperty(GameDifficulty difficulty, PropertyConfig normal) {
		return Get(difficulty).Property ?? normal;
	}

	private static int At(List<int> values, int level) {
		return values.Count == 0 ? 0 : values[Mathf.Clamp(level, 0, values.Count - 1)];
	}
}

[Serializable]
public class DifficultyValue {
	public List<int> Stat = new List<int>();
	public List<int> Exp = new List<int>();
	public int Limit;
	public List<int> Relative = new List<int>();
	// Null keeps the team's own trait table.
	public PropertyConfig Property;
}
