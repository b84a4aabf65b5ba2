using System;

/// <summary>The special rule of an event match.</summary>
public enum EventMatchType {
	FastMove,
	FastCast,
	FastAttack,
	SlowAttack,
	Defence,
	Weak,
	SpeedGame,
	Damage,
	Lose,
	CategoryBan,
}

/// <summary>An event match's rule; Category is the banned class for CategoryBan.</summary>
[Serializable]
public class EventMatchData {
	public EventMatchType Type;
	public ChampionCategory Category;
}
