using System;

/// <summary>
/// The rule a set is played under. The plain rule changes nothing; an event match's rule changes
/// what it names when the game starts (Apply).
/// </summary>
public class GameRule {
	public virtual void Apply(Game game) {
		// The plain rule leaves the game as it is.
	}
}

/// <summary>
/// Changes every champion's stats: MoveSpeed is added; Attack, AttackFrame (the base attack's
/// frames), SkillFrame (the skill's frames) and Defence are percent changes.
/// </summary>
public class PatchRule : GameRule {
	public int MoveSpeed;
	public int Attack;
	public int AttackFrame;
	public int SkillFrame;
	public int Defence;

	public override void Apply(Game game) {
		throw new NotImplementedException();
	}
}

/// <summary>Weakens the athletes: their stats count for less in the game.</summary>
public class AthleteRule : GameRule {
	public override void Apply(Game game) {
		throw new NotImplementedException();
	}
}

/// <summary>A speed game: a shorter set.</summary>
public class SettingRule : GameRule {
	public override void Apply(Game game) {
		throw new NotImplementedException();
	}
}

/// <summary>A damage match: the damage dealt decides the set.</summary>
public class DamageRule : GameRule {
	public override void Apply(Game game) {
		throw new NotImplementedException();
	}
}
