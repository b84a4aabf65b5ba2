using System;
using Banpick;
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
	public virtual int MoveSpeedMult { get { throw new NotImplementedException(); } }
}
