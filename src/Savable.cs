using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A record kept in the Store, filed under its class name. ID is its index there; -1 means not
/// stored (or deleted).
/// </summary>
[Serializable]
public class Savable {
	public int ID = -1;

	// Called after the record is added or loaded; overrides may touch other records.
	public virtual void Init(Config config, Store store) {
	}
}

/// <summary>
/// Everything a save holds, and the play time counted across sessions.
/// </summary>
[Serializable]
public class StoreData {
	public Dictionary<string, List<Savable>> Data = new Dictionary<string, List<Savable>>();
	public string AppVersion = Application.version;
	public DateTime LoadTime = DateTime.Now;
	public long PlayTimeSecond;
}

/// <summary>
/// The summary written at the head of a save file, read by the load screen without the rest.
/// </summary>
[Serializable]
public class SavePreview {
	public int Symbol;
	public CustomLogoData CustomLogo;
	public string Name;
	public int Year;
	public int LeagueLevel;
	public int Rank;
	public int Win;
	public int Lose;
	public int SetDiff;
	public int Gold;
	public DateTime LoadTime;
	public long PlayTimeSecond;
}

/// <summary>Marks a field holding another stored record.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReferenceAttribute : Attribute {
}

/// <summary>Marks a field holding a list of stored records.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReferenceListAttribute : Attribute {
}

/// <summary>
/// Adds a record to the store data together with every record it reaches through
/// [Reference] and [ReferenceList] fields; records already stored are left where they are.
/// </summary>
public class RefSerializer {
	private readonly Dictionary<string, List<Savable>> data;

	public RefSerializer(Dictionary<string, List<Savable>> data) {
		this.data = data;
	}

	public void Build<T>(T value) where T : Savable {
		Visit(value);
	}

	private void Visit(Savable value) {
		if (value == null) {
			return;
		}
		var name = value.GetType().Name;
		if (!data.ContainsKey(name)) {
			data.Add(name, new List<Savable>());
		}
		var list = data[name];
		if (value.ID >= 0 && value.ID < list.Count && list[value.ID] == value) {
			return;
		}
		list.Add(value);
		value.ID = list.Count - 1;

		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		for (var type = value.GetType(); type != null; type = type.BaseType) {
			foreach (var field in type.GetFields(flags | BindingFlags.DeclaredOnly)) {
				if (field.IsDefined(typeof(ReferenceAttribute))) {
					Visit(field.GetValue(value) as Savable);
				} else if (field.IsDefined(typeof(ReferenceListAttribute)) && field.GetValue(value) is IEnumerable items) {
					foreach (var item in items) {
						Visit(item as Savable);
					}
				}
			}
		}
	}
}
