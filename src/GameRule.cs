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
		foreach (var c in game.Champions) {
			var stat = c.GetPatch();
			c.Patch.MoveSpeed += MoveSpeed;
			c.Patch.Attack += stat.Attack * Attack / 100;
			c.Patch.Magic += stat.Magic * Attack / 100;
			c.Patch.Defence += stat.Defence * Defence / 100;
			var attack = c.NextAttack();
			if (attack) c.Patch.AttackSpeed += (attack.EndFrame + attack.Delay + stat.AttackSpeed) * AttackFrame / 100;
			var skill = c.Info.GetAction("Skill");
			if (skill) c.Patch.SkillCool += (skill.Delay + stat.SkillCool) * SkillFrame / 100;
		}
	}
}

/// <summary>Weakens the athletes: their stats count for a quarter in the game.</summary>
public class AthleteRule : GameRule {
	public override void Apply(Game game) {
		game.AthletePower = 25;
	}
}

/// <summary>A speed game: a set of half the length, where the dead come back sooner.</summary>
public class SettingRule : GameRule {
	public override void Apply(Game game) {
		game.Length /= 2;
		game.RespawnTime /= 2;
	}
}

/// <summary>A damage match: the damage dealt decides the set.</summary>
public class DamageRule : GameRule {
	public override void Apply(Game game) {
		game.ByDamage = true;
	}
}
