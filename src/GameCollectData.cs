using System.Collections.Generic;

/// <summary>The summary of a finished set sent as telemetry: sides, picks, bans, strategies and score.</summary>
public class GameCollectData {
	public int Set;
	public int BlueScore;
	public int RedScore;
	public TeamType Winner;
	public List<string> BluePick;
	public List<string> RedPick;
	public List<string> BlueBan;
	public List<string> RedBan;
	public Strategy BlueStrategy;
	public Strategy RedStrategy;

	public GameCollectData(Game game) {
		Set = game.Set;
		BlueScore = game.BlueScore;
		RedScore = game.RedScore;
		Winner = game.Winner;
		BluePick = game.GetPicks(TeamType.Blue);
		RedPick = game.GetPicks(TeamType.Red);
		BlueBan = new List<string>(game.BlueBan);
		RedBan = new List<string>(game.RedBan);
		BlueStrategy = game.BlueStrategy;
		RedStrategy = game.RedStrategy;
	}
}
