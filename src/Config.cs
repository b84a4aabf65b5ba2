using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's content: the leagues and the world tournament, champions, growth, items,
/// recruits, sponsors, upgrades and the look of athletes and controls.
/// </summary>
[CreateAssetMenu(fileName = "Config", menuName = "Config/Config")]
public class Config : ScriptableObject {
	public GameConfig Game;
	public LeagueConfig Amateur;
	public LeagueConfig SemiPro;
	public LeagueConfig Pro2;
	public LeagueConfig Pro;
	public TournamentConfig Worlds;
	public List<AthleteConfig> StartMember = new List<AthleteConfig>();
	public GrowthConfig Growth;
	public HairConfig Hair;
	public DifficultySetting Difficulty;
	public SpecialTrainingConfig SpecialTraining;
	public StreamingConfig Streaming;
	public List<RecruitConfig> Recruits = new List<RecruitConfig>();
	public SponserConfig Sponser;
	public GiftConfig Gift;
	public List<UpgradeConfig> Upgrades = new List<UpgradeConfig>();
	public AIPlayConfig AIPlayConfig;
	public TeamLogoConfig TeamLogo;
	// Items by type (four types), each list by item ID.
	public List<List<ItemConfig>> Items = new List<List<ItemConfig>>();
	public List<EntityViewInfo> EntityViews = new List<EntityViewInfo>();
	public List<InputIcon<ButtonType>> Buttons = new List<InputIcon<ButtonType>>();
	public List<InputIcon<AxisType>> Axes = new List<InputIcon<AxisType>>();

	private IEnumerable<CompetitionConfig> Competitions => new CompetitionConfig[] { Amateur, SemiPro, Pro2, Pro, Worlds }.Where(c => c != null);

	public CompetitionConfig GetCompetitionConfigByLevel(int level) {
		return Competitions.FirstOrDefault(c => c.Level == level);
	}

	// An AI team that took its competition's spare name is the config sharing the player's symbol.
	public TeamConfig FindTeam(string name) {
		return Competitions.SelectMany(c => c.Teams).FirstOrDefault(t => t.Name == name)
			?? Competitions.FirstOrDefault(c => c.SpareName == name)?.Teams.Find(t => t.Symbol == Store.Global.Get<TeamInfo>(0).Symbol);
	}

	public string FindTeamNameBySymbol(int symbol) {
		return Competitions.SelectMany(c => c.Teams).FirstOrDefault(t => t.Symbol == symbol)?.Name;
	}

	public T GetEntityInfo<T>(string name) where T : class {
		return Game.GetEntity<T>(name);
	}

	public EntityViewInfo GetEntityViewInfo(string name) {
		return EntityViews.Find(v => v.Name == name);
	}

	public Sprite GetButton(ButtonType type, bool outline) {
		return InputIcon<ButtonType>.Get(Buttons, type, outline);
	}

	public Sprite GetAxis(AxisType type, bool outline) {
		return InputIcon<AxisType>.Get(Axes, type, outline);
	}
}

/// <summary>The icon of a pad button or axis, plain and outlined.</summary>
[Serializable]
public class InputIcon<T> {
	public T Type;
	public Sprite Normal;
	public Sprite Outline;

	public static Sprite Get(List<InputIcon<T>> icons, T type, bool outline) {
		var icon = icons.Find(i => Equals(i.Type, type));
		return icon == null ? null : outline ? icon.Outline : icon.Normal;
	}
}

/// <summary>The order in which AI teams buy facility upgrades.</summary>
[Serializable]
public class AIPlayConfig {
	public List<UpgradeConfig> UpradeOrder = new List<UpgradeConfig>();
}

/// <summary>
/// The odds of a gift by league level: Material weighs a material gift against one weight per
/// item level (1..4).
/// </summary>
[Serializable]
public class GiftConfig {
	public List<GiftLevel> ByLeagueLevel = new List<GiftLevel>();
}

[Serializable]
public class GiftLevel {
	public float Material;
	public List<float> ByItemLevel = new List<float>();
}

/// <summary>A starting athlete of a new career.</summary>
[Serializable]
public class AthleteConfig {
	public int Attack;
	public int Defence;
	public List<string> Champions = new List<string>();
	public int ChampionValue;
	public int Age;
	public int Potential;
	public int Salary;

	public Athlete CreateAthlete(HairConfig hair, IRandomInterface rand) {
		var stat = new AthleteStat {
			Attack = ExpValue.ByStatValue(Attack),
			Defence = ExpValue.ByStatValue(Defence),
			Exp = Champions.Select(c => new ChampionExp(c, ExpValue.ByChampValue(ChampionValue))).ToList()
		};
		var athlete = new Athlete(true, stat, rand) {
			Potential = Potential,
			Age = Age,
			Salary = Salary,
			Look = AthleteLooks.CreateRandom(hair, rand),
			Result = new PlayerResult(),
			Properties = new List<AthleteProperty> { AthleteProperty.Create("null") }
		};
		// Stored as it is made, as TeamConfig's athletes are: teams and saves refer to it by ID.
		Store.Global.AddFirst(athlete);
		return athlete;
	}
}

/// <summary>The art an athlete's look is put together from.</summary>
[CreateAssetMenu(fileName = "HairConfig", menuName = "Config/HairConfig")]
public class HairConfig : ScriptableObject {
	public List<Sprite> Hairs = new List<Sprite>();
	public List<Sprite> Tatoos = new List<Sprite>();
	public List<Sprite> Glasses = new List<Sprite>();
	public List<Sprite> Tops = new List<Sprite>();
	public List<Sprite> Pants = new List<Sprite>();
	public List<Sprite> Boots = new List<Sprite>();
	public List<Color> HairColors = new List<Color>();
}

/// <summary>Named colours of the UI, and the colour of a win rate.</summary>
[CreateAssetMenu(fileName = "UILayoutConfig", menuName = "Config/UILayoutConfig")]
public class UILayoutConfig : ScriptableObject {
	public List<string> ColorNames = new List<string>();
	public List<Color> Colors = new List<Color>();
	// Win rates from each threshold up take the colour at the same index.
	public List<float> WinRateSteps = new List<float>();
	public List<Color> WinRateColors = new List<Color>();

	public Color GetColor(string name) {
		var index = ColorNames.IndexOf(name);
		return index < 0 ? Color.white : Colors[index];
	}

	public Color GetWinRateColor(float winRate) {
		var index = WinRateSteps.FindLastIndex(s => winRate >= s);
		return index < 0 ? Color.white : WinRateColors[index];
	}
}

namespace Samoyed.UI {
	public class UILayoutConfig : global::UILayoutConfig {
	}
}
