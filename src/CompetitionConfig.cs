using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a league or a tournament is made of: its teams, its level (1 for the lowest league),
/// its rewards, and the symbol and name an AI team takes when it shares the player's symbol.
/// </summary>
public class CompetitionConfig : ScriptableObject {
	public string Name;
	public int Symbol;
	public int Level;
	public int GoldBase;
	public int MaterialBase;
	public int MaxCount;
	public string SpareName;
	public int SpareSymbol;
	public float FanIncSetWin;
	public float FanIncSetLose;
	public List<TeamConfig> Teams = new List<TeamConfig>();
}

/// <summary>The reward base of a competition, as the match result config reads it.</summary>
[Serializable]
public class CompetitionInfo : Savable {
	public int GoldBase;
}

/// <summary>
/// The world tournament of one season: its teams dealt into four seeds.
/// </summary>
[Serializable]
public class TournamentInfo : LeagueInfo {
	public List<TeamInfo> Seed1;
	public List<TeamInfo> Seed2;
	public List<TeamInfo> Seed3;
	public List<TeamInfo> Seed4;

	public override Competition CreateCompetition(int season) {
		return Fill(new Tournament(), season, Store.Global.Config.Worlds.NormalBanpickDepth);
	}
}
