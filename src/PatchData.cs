using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>How strongly a balance patch moves a stat.</summary>
public enum PatchIntensity {
	Weak,
	Normal,
	Strong,
}

/// <summary>How often balance patches come; None means never.</summary>
public enum PatchTerm {
	Rarely,
	Normal,
	Often,
	None,
}

/// <summary>In which order new champions enter the game.</summary>
public enum ChampionPatchType {
	Classic,
	Random,
	RandomEvenly,
	Total,
}

/// <summary>
/// A balance change of one champion: each field is added to the champion's base stat (frames
/// for AttackSpeed and SkillCool, where more is slower).
/// </summary>
[Serializable]
public class PatchData {
	public string Name;
	public int Attack;
	public int Magic;
	public int Defence;
	public int MaxHp;
	public int AttackSpeed;
	public int SkillCool;
	public int MoveSpeed;

	public PatchData(string name) {
		Name = name;
	}

	public void Add(PatchData other) {
		Attack += other.Attack;
		Magic += other.Magic;
		Defence += other.Defence;
		MaxHp += other.MaxHp;
		AttackSpeed += other.AttackSpeed;
		SkillCool += other.SkillCool;
		MoveSpeed += other.MoveSpeed;
	}
}

/// <summary>
/// The balance state of every champion in a career, and how often each was used, won and lost.
/// </summary>
[Serializable]
public class ChampionPatch : Savable {
	public List<PatchData> Patches = new List<PatchData>();
	public List<int> Wins = new List<int>();
	public List<int> Loses = new List<int>();
	public List<int> Uses = new List<int>();

	public PatchData GetPatch(string name) {
		var patch = Patches.Find(p => p.Name == name);
		if (patch == null) {
			patch = new PatchData(name);
			Patches.Add(patch);
		}
		return patch;
	}

	public void ApplyPatch(PatchData patch) {
		GetPatch(patch.Name).Add(patch);
	}

	public List<int> GetWinCnts() {
		return new List<int>(Wins);
	}

	public List<int> GetLoseCnts() {
		return new List<int>(Loses);
	}

	public int GetUseCount(int index) {
		return Count(Uses, index);
	}

	public void ApplyMatchResult(Game game) {
		var blueWin = game.BlueScore > game.RedScore;
		foreach (var champion in game.FindChampions(c => true)) {
			var index = champion.InfoIndex;
			Increase(Uses, index);
			Increase((champion.Team == TeamType.Blue) == blueWin ? Wins : Loses, index);
		}
	}

	/// <summary>
	/// The next balance patch: the lowest win rates among the champions in play get a buff and
	/// the highest a nerf, one stat each, sized by the career's patch intensity.
	/// </summary>
	public List<PatchData> Patch(GameConfig config) {
		var intensity = Store.Global.Get<GamePlusData>(0)?.Intensity ?? PatchIntensity.Normal;
		var patch = Store.Global.Get<TodayData>(0)?.Patch ?? 0;
		var played = config.GetChampionsByPatch(patch).Select(c => config.GetChampionIndex(c.Name))
			.Where(i => Count(Wins, i) + Count(Loses, i) > 0)
			.OrderBy(i => (float) Count(Wins, i) / (Count(Wins, i) + Count(Loses, i))).ToList();
		var result = new List<PatchData>();
		var n = Math.Min(2, played.Count / 2);
		for (var i = 0; i < n; i++) {
			result.Add(Change(config.GetChampion(played[i]), intensity, 1));
			result.Add(Change(config.GetChampion(played[played.Count - 1 - i]), intensity, -1));
		}
		return result;
	}

	private static PatchData Change(ChampionInfo info, PatchIntensity intensity, int sign) {
		var patch = new PatchData(info.Name);
		switch (Store.Global.Rand.Range(0, 5)) {
			case 0:
				if (info.Attack > info.Magic) {
					patch.Attack = sign * intensity.AttackIntensity();
				} else {
					patch.Magic = sign * intensity.AttackIntensity();
				}
				break;
			case 1: patch.Defence = sign * intensity.DefenceIntensity(); break;
			case 2: patch.MaxHp = sign * intensity.HpIntensity(); break;
			case 3: patch.SkillCool = -sign * intensity.SkillCoolIntensity(); break;
			default: patch.AttackSpeed = -sign * intensity.AttackSpeedIntensity(); break;
		}
		return patch;
	}

	private static int Count(List<int> list, int index) {
		return index >= 0 && index < list.Count ? list[index] : 0;
	}

	private static void Increase(List<int> list, int index) {
		while (list.Count <= index) {
			list.Add(0);
		}
		list[index]++;
	}
}

/// <summary>
/// The patch at which each champion enters this career (by champion index); the order is
/// drawn once and handed to the game config on every load.
/// </summary>
[Serializable]
public class PatchOrderData : Savable {
	public List<int> Order;
	public List<int> Allowed;

	public void InitPatchOrder(TodayData today, GamePlusData plus, GameConfig config, IRandomInterface rand) {
		if (Order == null) {
			Order = CreateOrder(plus?.Champion ?? ChampionPatchType.Classic, config, rand);
		}
		config.PatchOrder = Order;
	}

	public void InitPatchOrderMulti(ChampionPatchType type) {
		var config = Store.Global.Config.Game;
		Order = CreateOrder(type, config, new UnityRandom());
		config.PatchOrder = Order;
	}

	/// <summary>Only the lobby's chosen champions can enter.</summary>
	public void SetInMulti(UsingChampData data) {
		Allowed = new List<int>(data.Champions);
		var config = Store.Global.Config.Game;
		Order = Mask(Order ?? CreateOrder(ChampionPatchType.Total, config, new UnityRandom()));
		config.PatchOrder = Order;
	}

	/// <summary>
	/// Classic keeps each champion's own patch. Random deals the same patch slots to shuffled
	/// champions; RandomEvenly deals them in turn across the categories; Total opens all at once.
	/// </summary>
	private List<int> CreateOrder(ChampionPatchType type, GameConfig config, IRandomInterface rand) {
		var champions = config.Champions;
		var order = champions.Select(c => type == ChampionPatchType.Total ? 0 : c.Patch).ToList();
		if (type == ChampionPatchType.Random || type == ChampionPatchType.RandomEvenly) {
			var slots = order.OrderBy(p => p).ToList();
			var indices = Enumerable.Range(0, champions.Count).ToList();
			rand.Shuffle(indices);
			if (type == ChampionPatchType.RandomEvenly) {
				indices = indices.GroupBy(i => champions[i].Category)
					.SelectMany(g => g.Select((index, rank) => (index, rank)))
					.OrderBy(x => x.rank).Select(x => x.index).ToList();
			}
			for (var i = 0; i < indices.Count; i++) {
				order[indices[i]] = slots[i];
			}
		}
		return Mask(order);
	}

	private List<int> Mask(List<int> order) {
		for (var i = 0; Allowed != null && i < order.Count; i++) {
			if (!Allowed.Contains(i)) {
				order[i] = int.MaxValue;
			}
		}
		return order;
	}
}
