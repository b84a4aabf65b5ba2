using System;

/// <summary>Something that happens to a set: requests made before it, and what its frames report.</summary>
public interface IGameEvent {
}

/// <summary>An event that concerns one athlete, dropped when that athlete does not play the set.</summary>
public interface IAthleteTargetGameEvent : IGameEvent {
	Athlete Target { get; }
}

/// <summary>An athlete asks to play the champion Champ; the request shows on its ban/pick slot.</summary>
[Serializable]
public class GamePickBonusEvent : IAthleteTargetGameEvent {
	public string Champ;
	public Athlete Target { get; set; }
}

/// <summary>An athlete asks that the champion Champ be banned.</summary>
[Serializable]
public class GameBanEvent : IAthleteTargetGameEvent {
	public string Champ;
	public Athlete Target { get; set; }
}

/// <summary>A champion of Team killed one of the other side.</summary>
[Serializable]
public class KillEvent : IGameEvent {
	public TeamType Team;
	public string Killer;
	public string Victim;
}

/// <summary>The entity (by name) leaves the field for good.</summary>
[Serializable]
public class RemoveEntityEvent : IGameEvent {
	public string Entity;
}

/// <summary>The dead champion (by name) comes back at its team's start.</summary>
[Serializable]
public class RespawnEvent : IGameEvent {
	public string Entity;
	public float X;
	public float Y;
}
