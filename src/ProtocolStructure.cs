/*
 * Serializable packet types for session control and match play: index assignment, a whole-store
 * sync, scene changes, match loading and start, ban-pick, athlete selection and swaps, frame
 * batches and strategy changes. OnBanPickPacket and OnAthleteSwapPacket add a Team field to the
 * choice that their request counterparts carry. MatchLoadedPacket and RunBanpickPacket have no
 * fields, so their type alone is the message.
 */
using System.Collections.Generic;

[System.Serializable]
public class SetIndexPacket: TFMPacket
{	
	public int Index;
}

[System.Serializable]
public class StoreSyncPacket: TFMPacket
{
	public StoreData Data;
}

[System.Serializable]
public class ChangeScenePacket: TFMPacket
{
	public string SceneName;
}

[System.Serializable]
public class MatchLoadedPacket: TFMPacket
{
}

[System.Serializable]
public class MatchStartPacket: TFMPacket
{
	// The server's draw for the set's game and the sides' strategies: both players play the same game.
	public int Seed;
	public Strategy BlueStrategy;
	public Strategy RedStrategy;
}

[System.Serializable]
public class BanPickRequestPacket: TFMPacket
{
	public string ChampionID;
	public int Step;
}

[System.Serializable]
public class OnBanPickPacket: TFMPacket
{
	public int Team;
	public string ChampionID;
}

[System.Serializable]
public class AthleteSelectPacket: TFMPacket
{
	public List<int> Selected;
}

[System.Serializable]
public class RequestAthleteSwapPacket: TFMPacket
{
	public int From;
	public int To;
}

[System.Serializable]
public class OnAthleteSwapPacket: TFMPacket
{
	public int Team;
	public int From;
	public int To;
}

[System.Serializable]
public class GameFrame
{
	public GameFrameData Frame;
	/// <summary>
	/// Index lets one GameFramePacket batch several frames while keeping each frame's position.
	/// </summary>
	public int Index;
}

[System.Serializable]
public class GameFramePacket: TFMPacket
{
	public List<GameFrame> Frames;
}

[System.Serializable]
public class SetStrategyPacket: TFMPacket
{
	public int Team;
	public Strategy Strategy;
}

[System.Serializable]
public class RunBanpickPacket: TFMPacket
{
}
