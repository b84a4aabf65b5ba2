using System;
using System.Linq;
using Banpick;

/// <summary>
/// Fearless drafting: Soft bars a team from the champions it picked itself in the last
/// ApplyRound sets, Hard bars every champion picked in them for both teams.
/// </summary>
public enum FearlessMode {
	None,
	Soft,
	Hard,
}

/// <summary>The draft rules of a career or a lobby.</summary>
[Serializable]
public class BanpickModeData : Savable {
	public FearlessMode Mode;
	public int ApplyRound = 1;

	/// <summary>The champions a set needs with this mode: its picks and bans, plus what the
	/// fearless rule takes away in the sets it covers.</summary>
	public int MinimumChampionCount(int playerCount) {
		var rule = playerCount <= 2 ? 0 : playerCount == 3 ? 1 : 2;
		var bans = BanpickUtil.GetTurns(rule).Count(t => t.Item2 > 0 && !t.Item3);
		var picks = 2 * playerCount;
		switch (Mode) {
			case FearlessMode.Soft: return picks + bans + playerCount * ApplyRound;
			case FearlessMode.Hard: return picks + bans + picks * ApplyRound;
			default: return picks + bans;
		}
	}

	/// <summary>The first patch of a career: the first that opens enough champions.</summary>
	public int StartPatch(int playerCount) {
		var game = Store.Global.Config.Game;
		var need = MinimumChampionCount(playerCount);
		var last = Enumerable.Range(0, game.Champions.Count).Select(game.GetEntryPatch).Where(p => p < int.MaxValue).DefaultIfEmpty(1).Max();
		var patch = 1;
		while (patch < last && game.GetChampionsByPatch(patch).Count < need) {
			patch++;
		}
		return patch;
	}
}

// The match code names the 1v1 Pve: SingleMatchLobby starts it as SingleMatch and MatchHandler
// plays it (its one fixture, back to the lobby at the end) as Pve, so they are one type.
public enum MultiplayType {
	League,
	SingleMatch,
	Pve = SingleMatch,
}

/// <summary>What kind of multiplayer game a save belongs to, and its settings.</summary>
[Serializable]
public class MultiplayData : Savable {
	public MultiplayType Type;
	public MultiLeagueConfig League;
	public SingleMatchConfig SingleMatch;
}

/// <summary>The settings of a multiplayer league, shared through the lobby as JSON.</summary>
[Serializable]
public class MultiLeagueConfig {
	public bool IsExpand;
	public bool IsPatch;
	public bool AddNewChampion;
	public int LeagueLevel;
	public int Round;
	public bool RunPlayoff;
	public int StartGold;
	public string ChampionUseType;
	public string ChampionBalanceType;
	public UsingChampData UseData;
	public BalanceChampData BalanceData;
}

/// <summary>The settings of a 1v1 match: draft athletes or bring the team's own.</summary>
[Serializable]
public class SingleMatchConfig {
	public bool IsDraft;
}
