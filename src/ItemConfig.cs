using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// An equipment item: its type (0..3, one list each in Config.Items), ID within the type,
/// level (1..4), price and options.
/// </summary>
[Serializable]
public class ItemConfig {
	public int Type;
	public int ID;
	public string Key;
	public int Level;
	public int Price;
	public bool FromMaking;
	public List<ItemOption> Options = new List<ItemOption>();
}

[Serializable]
public class ItemOption {
	// The option's kind is named by "$type" in the data.
	[JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
	public ItemOptionConfig Data;
}

/// <summary>One effect of an item; the kinds derive from it.</summary>
[Serializable]
public class ItemOptionConfig {
	public virtual string EditorName { get { return GetType().Name; } }

	public virtual string GetDesc(I18nTable table) {
		return table.Get("item.desc." + EditorName);
	}
}

[Serializable]
public class ItemAttackConfig : ItemOptionConfig {
	public int Attack;
	public override string GetDesc(I18nTable table) {
		return new I18nString("item.desc.attack", table).Build(new Dictionary<string, string> { { "value", Attack.ToString() } });
	}
}

[Serializable]
public class ItemAttackSpeedConfig : ItemOptionConfig {
	public int Value;
	public override string GetDesc(I18nTable table) {
		return new I18nString("item.desc.attack_speed", table).Build(new Dictionary<string, string> { { "value", Value.ToString() } });
	}
}

/// <summary>Champion levels for one champion (Champion set) or one category.</summary>
[Serializable]
public class ItemChampConfig : ItemOptionConfig {
	public string Champion;
	public ChampionCategory Category;
	public int Value;
	public override string GetDesc(I18nTable table) {
		var target = string.IsNullOrEmpty(Champion) ? Category.ToKey() : "champion." + Champion.ToEnLower();
		return new I18nString("item.desc.champion", table).Build(new Dictionary<string, string> { { "target", target }, { "value", Value.ToString() } });
	}
}

/// <summary>The sums of the equipped items' options.</summary>
public static class ItemOptionExt {
	public static int GetAttackBuff(this List<ItemOptionConfig> buffs) {
		return buffs.OfType<ItemAttackConfig>().Sum(b => b.Attack);
	}

	public static int GetDefenceBuff(this List<ItemOptionConfig> buffs) {
		return buffs.OfType<ItemDefenceConfig>().Sum(b => b.Defence);
	}

	public static int GetAttackSpeedBuff(this List<ItemOptionConfig> buffs) {
		return buffs.OfType<ItemAttackSpeedConfig>().Sum(b => b.Value);
	}

	public static int GetSkillSpeedBuff(this List<ItemOptionConfig> buffs) {
		return buffs.OfType<ItemSkillConfig>().Sum(b => b.Value);
	}

	public static int GetVampBuff(this List<ItemOptionConfig> buffs) {
		return buffs.OfType<ItemVampConfig>().Sum(b => b.Value);
	}

	public static int GetChampBuff(this List<ItemOptionConfig> buffs, string champion) {
		return buffs.OfType<ItemChampConfig>().Where(b => b.Champion == champion).Sum(b => b.Value);
	}

	public static int GetChampBuff(this List<ItemOptionConfig> buffs, ChampionCategory category) {
		return buffs.OfType<ItemChampConfig>().Where(b => string.IsNullOrEmpty(b.Champion) && b.Category == category).Sum(b => b.Value);
	}
}

/// <summary>A crafting slot's state; a slot stays Lock until its upgrade opens it.</summary>
public enum MakingState {
	Lock,
	Wait,
	Making,
	Done,
}

/// <summary>
/// A crafting slot: the materials put in (four kinds), the work left, and the item rolled.
/// </summary>
[Serializable]
public class ItemMaking {
	public MakingState State;
	public int[] Used = new int[4];
	public int TotalWork;
	public int RemainWork;
	public (int, int ID) Result;

	/// <summary>
	/// Rolls a craftable item: its type weighed by the materials of each kind, its level by the
	/// total put in (every 20 units one level more, up to 4).
	/// </summary>
	public ItemConfig Make(Config config) {
		var rand = new UnityRandom();
		var total = Used.Sum();
		var roll = rand.Range(0, Mathf.Max(1, total));
		var type = 0;
		while (type < Used.Length - 1 && roll >= Used[type]) {
			roll -= Used[type];
			type++;
		}
		var level = Mathf.Clamp(1 + total / 20, 1, 4);
		var items = config.Items[type].Where(i => i.FromMaking).ToList();
		var atLevel = items.Where(i => i.Level == level).ToList();
		return (atLevel.Count > 0 ? atLevel : items).RandomSelect(rand);
	}
}
