using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public enum ChampionCategory {
	Melee,
	Ranger,
	Magic,
	Priest,
	Assassin,
	Total,
}

public static class ChampionCategoryExt {
	public static string ToKey(this ChampionCategory category) {
		return "champion.category." + category.ToString().ToLowerInvariant();
	}
}

/// <summary>
/// A champion's base data: its stats and its actions by name ("BaseAttack", "Skill", ...).
/// </summary>
[Serializable]
public class ChampionInfo {
	public string Name;
	public string NameKey;
	public ChampionCategory Category;
	// The patch at which the champion enters a classic career.
	public int Patch;
	public int MaxHp;
	public int Attack;
	public int Magic;
	public int Defence;
	public int MoveSpeed;
	public int AttackRange;
	// Kinds of action (ActionSwitch) are named by "$type" in the data.
	[JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
	public Dictionary<string, Action> Actions = new Dictionary<string, Action>();

	// A switch of actions is no plain action: GetAction answers null for it (BalanceChampPopup then
	// takes the switch's first action), GetAction<ActionSwitch> gives the switch.
	public Action GetAction(string name) {
		var action = GetAction<Action>(name);
		return action is ActionSwitch ? null : action;
	}

	public T GetAction<T>(string name) where T : Action {
		return Actions.TryGetValue(name, out var action) ? action as T : null;
	}
}

/// <summary>An athlete's experience with one champion (a struct: the stat lists copy it out and back).</summary>
[Serializable]
public struct ChampionExp {
	public string Name;
	public ExpValue Value;

	public ChampionExp(string name, ExpValue value) {
		Name = name;
		Value = value;
	}
}

/// <summary>What an athlete's trait adds in a match.</summary>
[Serializable]
public class StatBuff {
	public int AttackSpeed;
	public int SkillSpeed;
	public int MoveSpeed;
	public int DefenceIgnore;
}

/// <summary>How far an AI athlete's stat limits are moved from the league's.</summary>
[Serializable]
public class StatAdjust {
	public int Attack;
	public int Defence;
	public int[] Exps;
}
