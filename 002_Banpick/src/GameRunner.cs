using System;
using System.Collections.Concurrent;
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

	/// <summary>The AI's ban (or pick) for the team, by champion name; rev searches for a loss.</summary>
	public static Task<string> RunBanpick(IBanPick banpick, TeamType team, bool isPick, bool rev) {
		return Task.Run(() => {
			var champ = isPick ? banpick.RecommendPick(team, false, SearchTime, rev) : banpick.RecommendBan(team, false, SearchTime, rev);
			return champ?.Name;
		});
	}

	/// <summary>
	/// Plays out a fixture nobody watches: its sets are decided by the way given (a simulation,
	/// at random, a forced win or loss of the blue side, or the teams' stats) and the result is
	/// stored; saveStat also stores each set's GameStat.
	/// </summary>
	public static void RunAutoSchedule(MatchSchedule schedule, bool saveStat, GamePlayType type) {
		throw new NotImplementedException();
	}
}
