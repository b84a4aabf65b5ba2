using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Banpick;

/// <summary>
/// Runs games and drafts away from the frame loop: a watched game's frames are queued for the
/// view as they are simulated, an AI draft move is searched on a worker, and a fixture nobody
/// watches is resolved at once.
/// </summary>
public static class GameRunner {
	// How long (in seconds) the AI may search for one ban or pick.
	const float SearchTime = 1f;

	/// <summary>
	/// Simulates the game on a worker thread; each frame is queued as soon as it is made, the
	/// last one with IsEnd set.
	/// </summary>
	public static ConcurrentQueue<GameFrameData> RunGame(Game game) {
		var queue = new ConcurrentQueue<GameFrameData>();
		Task.Run(() => {
			GameFrameData frame;
			do {
				frame = game.Step();
				queue.Enqueue(frame);
			} while (!frame.IsEnd);
		});
		return queue;
	}

	/// <summary>
	/// The AI's ban (or pick) for the team, by champion name: the search's best for the team (it
	/// searches as the side to move, isPlayer); rev searches for a loss (its worst).
	/// </summary>
	public static Task<string> RunBanpick(IBanPick banpick, TeamType team, bool isPick, bool rev) {
		return Task.Run(() => {
			var champ = isPick ? banpick.RecommendPick(team, !rev, SearchTime, rev) : banpick.RecommendBan(team, !rev, SearchTime, rev);
			return champ?.Name;
		});
	}

	/// <summary>
	/// Plays out a fixture nobody watches: its sets are decided by the way given (a simulation,
	/// at random, a forced win or loss of the blue side, or the teams' stats) and the result is
	/// stored; saveStat also stores each set's GameStat.
	/// </summary>
	public static void RunAutoSchedule(MatchSchedule schedule, bool saveStat, GamePlayType type) {
		var store = Store.Global;
		var rand = store.Rand;
		TeamInfo team1 = schedule.BlueTeam, team2 = schedule.RedTeam;
		int win1 = 0, win2 = 0, kill1 = 0, kill2 = 0;
		while (win1 < schedule.NeedWin && win2 < schedule.NeedWin) {
			var set = win1 + win2 + 1;
			// Sides swap every set, as in a watched match.
			var swap = set % 2 == 0;
			var game = new Game(schedule.PlayerCount, set, schedule.NeedWin, store.Config.Game, swap ? team2 : team1, swap ? team1 : team2,
				new RandomWrapper(rand.Range(0, 100000000)), false);
			bool team1Win;
			int team1Kill, team2Kill;
			if (type == GamePlayType.Simulation) {
				Draft(game);
				while (!game.IsEnd) game.Step();
				team1Win = (game.Winner == TeamType.Blue) != swap;
				team1Kill = swap ? game.RedScore : game.BlueScore;
				team2Kill = swap ? game.BlueScore : game.RedScore;
				store.Get<ChampionPatch>(0)?.ApplyMatchResult(game);
			} else {
				var chance = type == GamePlayType.Stat ? Power(team1, schedule.PlayerCount) / (Power(team1, schedule.PlayerCount) + Power(team2, schedule.PlayerCount)) : 0.5f;
				team1Win = type == GamePlayType.Win || type != GamePlayType.Lose && rand.Range(0f, 1f) < chance;
				var winKill = rand.Range(5, 16);
				var loseKill = rand.Range(0, winKill);
				team1Kill = team1Win ? winKill : loseKill;
				team2Kill = team1Win ? loseKill : winKill;
			}
			if (team1Win) win1++;
			else win2++;
			kill1 += team1Kill;
			kill2 += team2Kill;
			if (saveStat) {
				var winner = team1Win != swap ? TeamType.Blue : TeamType.Red;
				var stats = game.Champions.Select(c => new AthleteMatchStat { AthleteID = c.Athlete.Athlete.ID, Stat = c.Stat }).ToList();
				game.SaveStat(schedule, winner, swap ? team2Kill : team1Kill, swap ? team1Kill : team2Kill, stats);
				foreach (var c in game.Champions) {
					schedule.ApplyPlayerResult(game, c.Stat, c.Athlete.Athlete);
				}
			}
		}
		schedule.ApplyMatchResult(win1, win2, kill1, kill2);
	}

	/// <summary>
	/// Plays the fixtures of the season up to today that the team is not in and nobody played:
	/// simulated (their sets stored) in the team's competition, at random elsewhere.
	/// </summary>
	public static void RunOthers(TeamInfo team) {
		var today = Store.Global.Get<TodayData>(0);
		foreach (var schedule in Store.Global.Query<MatchSchedule>(s => !s.IsPlaying && s.Date.Season == today.Time.Season
			&& s.Date.Day <= today.Time.Day && s.BlueTeam != team && s.RedTeam != team)) {
			var mine = schedule.Competition == team.Participating;
			RunAutoSchedule(schedule, mine, mine ? GamePlayType.Simulation : GamePlayType.Random);
		}
	}

	// The stat total of the athletes who would play.
	static float Power(TeamInfo team, int playerCount) {
		return Lineup(team, playerCount).Sum(a => a.StatSum) + 1f;
	}

	static List<Athlete> Lineup(TeamInfo team, int playerCount) {
		return team.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).Take(playerCount).ToList();
	}

	/// <summary>
	/// A quick draft by the turns of the day's rule: a side bans the open champion the other
	/// side's athletes know best, and its next athlete picks the open champion it knows best.
	/// </summary>
	static void Draft(Game game) {
		var today = Store.Global.Get<TodayData>(0);
		var open = OpenChampions(game.Config, today);
		var lineups = new Dictionary<TeamType, List<Athlete>> {
			{ TeamType.Blue, Lineup(game.BlueTeam, game.PlayerCount) },
			{ TeamType.Red, Lineup(game.RedTeam, game.PlayerCount) },
		};
		var picked = new Dictionary<TeamType, int> { { TeamType.Blue, 0 }, { TeamType.Red, 0 } };
		foreach (var (team, left, isPick) in BanpickUtil.GetTurns(today.BanpickRule)) {
			if (left == 0 || open.Count == 0) break;
			if (!isPick) {
				var ban = BestKnown(open, lineups[team.Enemy()]);
				open.Remove(ban);
				(team == TeamType.Blue ? game.BlueBan : game.RedBan).Add(ban);
			} else if (picked[team] < lineups[team].Count) {
				var athlete = lineups[team][picked[team]++];
				var pick = BestKnown(open, new[] { athlete });
				open.Remove(pick);
				game.AddChampion(pick, team, athlete);
			}
		}
	}

	/// <summary>The champions open in today's draft: the patch's, less the day's global ban.</summary>
	public static List<string> OpenChampions(GameConfig config, TodayData today) {
		return config.GetChampionsByPatch(today.Patch).Select(c => c.Name).Where(n => n != today.GlobalBan).ToList();
	}

	/// <summary>The open champion the athletes know best (a quick draft's ban against them, or pick for them).</summary>
	public static string BestKnown(List<string> open, IEnumerable<Athlete> athletes) {
		return open.OrderByDescending(n => athletes.Max(a => a.GetExp(n))).First();
	}
}
