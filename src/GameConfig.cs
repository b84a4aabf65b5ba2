using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>How a simulated game runs: frames per second and its regular length, in frames.</summary>
[Serializable]
public class GameSetting {
	public int FramePerSecond;
	public int GameLength;
}

/// <summary>
/// The champions, by index, name and the patch they enter at, and the game's timing.
/// </summary>
[CreateAssetMenu(fileName = "GameConfig", menuName = "Config/GameConfig")]
public class GameConfig : ScriptableObject {
	public List<ChampionInfo> Champions = new List<ChampionInfo>();
	public GameSetting Setting = new GameSetting();

	// The career's entry patch per champion index (set by PatchOrderData); null keeps each
	// champion's own Patch.
	[NonSerialized]
	public List<int> PatchOrder;

	public ChampionInfo GetChampion(int index) {
		return index >= 0 && index < Champions.Count ? Champions[index] : null;
	}

	public ChampionInfo GetChampionByName(string name) {
		return Champions.Find(c => c.Name == name);
	}

	public int GetChampionIndex(string name) {
		return Champions.FindIndex(c => c.Name == name);
	}

	public T GetEntity<T>(string name) where T : class {
		return GetChampionByName(name) as T;
	}

	public int GetEntryPatch(int index) {
		return PatchOrder != null && index < PatchOrder.Count ? PatchOrder[index] : Champions[index].Patch;
	}

	/// <summary>A new list of the champions open at the patch, in index order.</summary>
	public List<ChampionInfo> GetChampionsByPatch(int patch) {
		return Champions.Where((c, i) => GetEntryPatch(i) <= patch).ToList();
	}

	/// <summary>The names of the champions that enter exactly at the patch.</summary>
	public List<string> GetNowPatched(int patch) {
		return Champions.Where((c, i) => GetEntryPatch(i) == patch).Select(c => c.Name).ToList();
	}
}
