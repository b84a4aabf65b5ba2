using System;
using Banpick;
using New;
using UnityEngine;

/// <summary>How an entity is bound to another: None for a champion of its own, Summon for one a champion calls up.</summary>
public enum LinkType {
	None,
	Summon,
}

/// <summary>
/// A champion on the field: its info, team, the athlete who plays it (as the numbers the game
/// reads) and its state in the game. Summoned entities (Ogre) derive from it.
/// </summary>
public class Champion {
	public readonly Game Game;
	public readonly ChampionInfo Info;
	public readonly int InfoIndex;
	public readonly TeamType Team;
	public readonly LinkType Link;
	// The champion's balance change in this game: a copy of the career's, which a rule may change.
	public readonly PatchData Patch;

	public int ID;
	public AthleteCache Athlete;
	// The athlete was not on the field in the match's first set.
	public bool IsChange;
	public AthleteGameStat Stat = new AthleteGameStat();

	public Vector2Int Position;
	public Vector2Int Spawn;
	public int Hp;
	public bool IsDead => Hp <= 0;

	public Champion(Game game, ChampionInfo info, TeamType team, PatchData patch, LinkType link = LinkType.None)
		: this(game, info, team, default, patch, link) {
	}

	public Champion(Game game, ChampionInfo info, TeamType team, Vector2Int position, PatchData patch, LinkType link = LinkType.None) {
		Game = game;
		Info = info;
		InfoIndex = game.Config.GetChampionIndex(info.Name);
		Team = team;
		Position = position;
		Patch = new PatchData(info.Name);
		if (patch != null) Patch.Add(patch);
		Link = link;
		Stat.Champion = info.Name;
	}

	/// <summary>
	/// The champion's stats in this game: its info's with the patch added (AttackSpeed and SkillCool
	/// stay the frames added to its actions).
	/// </summary>
	public PatchData GetPatch() {
		return new PatchData(Info.Name) {
			Attack = Info.Attack + Patch.Attack,
			Magic = Info.Magic + Patch.Magic,
			Defence = Info.Defence + Patch.Defence,
			MaxHp = Info.MaxHp + Patch.MaxHp,
			MoveSpeed = Info.MoveSpeed + Patch.MoveSpeed,
			AttackSpeed = Patch.AttackSpeed,
			SkillCool = Patch.SkillCool,
		};
	}

	public virtual int MoveSpeed { get { return GetPatch().MoveSpeed; } }

	// The share (in percent) of the athlete's speed buff that is added to the move speed.
	public virtual int MoveSpeedMult { get { return 100; } }

	// What the game reads while it runs (set up when it starts): the athlete's power and guard in
	// percent, its speed buffs, the target policy and the state of the current action.
	public int MaxHp;
	public int Power = 100;
	public int Guard = 100;
	public StatBuff Buff = new StatBuff();
	public int Vamp;
	public bool Thorn;
	public ActionTargetBreaker Breaker;
	public Champion Target;
	public Action Doing;
	public string DoingName;
	public int DoingStart;
	// The frame the action lands on.
	public int DoingFrame;
	public int AttackReady;
	public int SkillReady;
	public int UltReady;
	public int UltCast = -1;
	public int StaggerEnd;
	public int RespawnAt;
	public int AliveSince;
	public int Combo;
	// When each enemy last hit this champion (for assists).
	public readonly System.Collections.Generic.Dictionary<Champion, int> HitBy = new System.Collections.Generic.Dictionary<Champion, int>();

	public int Move => Mathf.Max(1, MoveSpeed + Buff.MoveSpeed * MoveSpeedMult / 100);

	public float Distance(Champion other) {
		return Vector2.Distance(new Vector2(Position.x, Position.y), new Vector2(other.Position.x, other.Position.y));
	}

	public int Range(Action action) {
		return action.Range > 0 ? action.Range : Info.AttackRange;
	}

	/// <summary>The base attack to play next: a switch of base attacks is taken in turn.</summary>
	public Action NextAttack() {
		var action = Info.GetAction<Action>("BaseAttack");
		return action is ActionSwitch s && s.Actions.Count > 0 ? s.Actions[Combo % s.Actions.Count] : action;
	}
}
