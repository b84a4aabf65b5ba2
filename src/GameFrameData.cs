using System;
using System.Collections.Generic;

/// <summary>
/// One simulated frame as the view plays it (and as a server sends it to clients): every entity's
/// state, the events of the frame, the score, and whether the game ended with it.
/// </summary>
[Serializable]
public class GameFrameData {
	public int Frame;
	public List<EntityFrame> Entities = new List<EntityFrame>();
	public List<IGameEvent> Events = new List<IGameEvent>();
	public int BlueScore;
	public int RedScore;
	public bool IsEnd;
	public TeamType Winner;
}

/// <summary>An entity's state in a frame: where it is, its health and the action it plays.</summary>
[Serializable]
public class EntityFrame {
	public int ID;
	public string Name;
	public TeamType Team;
	public float X;
	public float Y;
	public int Hp;
	// The action being played ("BaseAttack", "Skill", ...), empty when moving or idle.
	public string Action;
	// How long the action takes in seconds, below 0 when there is none.
	public float ActionTime;
	public int Dealing;
	public int Damaged;
	public int Healing;
	public int Kill;
	public int Death;
	public int Assist;
}
