using System;
using System.Collections.Generic;
using System.Linq;
using Banpick;

/// <summary>
/// One set of a match as it is simulated: the two sides' champions (each played by an athlete),
/// their bans, strategies and the rule, advanced a frame at a time until IsEnd. Scores are kills.
/// </summary>
public class Game {
	public readonly int PlayerCount;
	// The set's number within its match (1 for the first).
	public readonly int Set;
	public readonly int WinMatch;
	public readonly GameConfig Config;
	public readonly TeamInfo BlueTeam;
	public readonly TeamInfo RedTeam;
	public readonly RandomWrapper Rand;
	// Whether the game is watched (played on a GameView) rather than only resolved.
	public readonly bool IsVisual;
	public readonly GameRule Rule;

	public Strategy BlueStrategy;
	public Strategy RedStrategy;

	public readonly List<string> BlueBan = new List<string>();
	public readonly List<string> RedBan = new List<string>();
	public readonly List<Champion> Champions = new List<Champion>();
	public readonly List<IGameEvent> Events = new List<IGameEvent>();

	public int Frame;
	public int BlueScore;
	public int RedScore;
	public bool IsEnd;
	public TeamType Winner;

	public Game(int playerCount, int set, int winMatch, GameConfig config, TeamInfo blue, TeamInfo red,
		RandomWrapper rand, bool isVisual, GameRule rule = null, Strategy? blueStrategy = null, Strategy? redStrategy = null) {
		PlayerCount = playerCount;
		Set = set;
		WinMatch = winMatch;
		Config = config;
		BlueTeam = blue;
		RedTeam = red;
		Rand = rand;
		IsVisual = isVisual;
		Rule = rule ?? new GameRule();
		SetStrategy(blueStrategy ?? blue?.Strategy ?? new Strategy(), redStrategy ?? red?.Strategy ?? new Strategy());
	}

	public Strategy GetStrategy(TeamType team) {
		return team == TeamType.Blue ? BlueStrategy : RedStrategy;
	}

	public int GetScore(TeamType team) {
		return team == TeamType.Blue ? BlueScore : RedScore;
	}

	/// <summary>
	/// Puts the athlete on the field with the named champion (its patch from the career unless one
	/// is given) and returns the champion's entity ID. isChange marks an athlete swapped in after
	/// the first set.
	/// </summary>
	public int AddChampion(string name, TeamType team, Athlete athlete, bool isChange = false, PatchData patch = null) {
		var info = Config.GetChampionByName(name);
		patch = patch ?? Store.Global.Get<ChampionPatch>(0)?.GetPatch(name) ?? new PatchData(name);
		var champion = new Champion(this, info, team, patch) {
			ID = Champions.Count,
			Athlete = new AthleteCache(athlete),
			IsChange = isChange,
		};
		Champions.Add(champion);
		return champion.ID;
	}

	public void AddEvent(IGameEvent e) {
		Events.Add(e);
	}

	public void SetStrategy(Strategy blue, Strategy red) {
		BlueStrategy = blue;
		RedStrategy = red;
	}

	public List<Champion> FindChampions(Func<Champion, bool> pred) {
		return Champions.Where(pred).ToList();
	}

	public Champion GetChampion(int id) {
		return Champions.Find(c => c.ID == id);
	}

	/// <summary>
	/// Advances the game by one frame (movement, actions, deaths, respawns, the clock and the end)
	/// and returns what the frame looks like.
	/// </summary>
	public GameFrameData Step() {
		throw new NotImplementedException();
	}

	/// <summary>
	/// Stores the finished set (teams, scores, bans, picks, winner and each athlete's numbers) as a
	/// GameStat of the match, and returns it.
	/// </summary>
	public GameStat SaveStat(MatchSchedule match, TeamType winTeam, int blueScore, int redScore, List<AthleteMatchStat> stats) {
		throw new NotImplementedException();
	}
}
