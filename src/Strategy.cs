using System;

public enum StrategyAllyDistance {
	None,
	Close,
	Far,
}

public enum StrategyUltCombo {
	None,
	Together,
	Apart,
}

public enum StrategyUltTiming {
	None,
	Early,
	Late,
}

/// <summary>
/// A team's match plan; None in a part means no order for it. A struct: resetting a team's
/// plan to default gives all None.
/// </summary>
[Serializable]
public struct Strategy {
	public StrategyAllyDistance Distance;
	public StrategyUltCombo Combo;
	public StrategyUltTiming Timing;
}

/// <summary>Language keys of the strategy choices.</summary>
public static class StrategyKeys {
	public static string Applyed(StrategyAllyDistance value) {
		return "stadium.strategy.distance." + value.ToString().ToLowerInvariant();
	}

	public static string Applyed(StrategyUltCombo value) {
		return "stadium.strategy.combo." + value.ToString().ToLowerInvariant();
	}

	public static string Applyed(StrategyUltTiming value) {
		return "stadium.strategy.timing." + value.ToString().ToLowerInvariant();
	}
}
