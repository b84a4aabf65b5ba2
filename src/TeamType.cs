using System;

/// <summary>The two sides of a match; Blue moves first in a draft.</summary>
public enum TeamType {
	Blue,
	Red,
}

public static class TeamTypeExt {
	public static TeamType Enemy(this TeamType team) {
		return team == TeamType.Blue ? TeamType.Red : TeamType.Blue;
	}
}

/// <summary>The four leagues, lowest first; their configs are numbered from 1.</summary>
public enum LeagueLevel {
	Amateur,
	SemiPro,
	Pro2,
	Pro,
}

/// <summary>How strong a quick-start team is: each step skips four team configs.</summary>
public enum TeamPower {
	Top,
	Middle,
	Bottom,
}

/// <summary>Where an athlete plays for its team.</summary>
public enum AthleteBelong {
	FirstTeam,
	Academy,
}

/// <summary>An athlete's role in a match.</summary>
public enum MatchPosition {
	Dealer,
	Tanker,
	Healer,
}

/// <summary>A scouted athlete's play style.</summary>
public enum PlayType {
	ONE,
	Balance,
	All,
}

/// <summary>How a match is decided when it is not watched.</summary>
public enum GamePlayType {
	Simulation,
	Random,
	Win,
	Lose,
	Stat,
}
