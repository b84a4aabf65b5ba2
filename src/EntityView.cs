using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The art of an entity kind (a champion or what it summons), by the entity's name: the prefab the
/// field shows, the face and the flip-book frames of the ban/pick screen.
/// </summary>
[Serializable]
public class EntityViewInfo {
	public string Name;
	public GameObject ViewPrefab;
	public Sprite Face;
	public List<Sprite> Idle = new List<Sprite>();
	public List<Sprite> BaseAttack = new List<Sprite>();
}

/// <summary>An entity on the field of a GameView; the view moves it as frames are played.</summary>
public class EntityView : MonoBehaviour {
	public EntityViewInfo Info;
	public int ID;
	public TeamType Team;

	/// <summary>Shows the entity where the frame has it, off the field while dead.</summary>
	public virtual void Apply(EntityFrame frame) {
		transform.localPosition = new Vector3(frame.X, frame.Y, 0);
		gameObject.SetActive(frame.Hp > 0);
	}
}

/// <summary>
/// A champion on the field: its animators follow the action being played (SpeedBehaviour fits a
/// clip into ActionPlayingTime), and Stat holds its athlete's numbers in the set so far.
/// </summary>
public class ChampionView : EntityView {
	public Animator EffectRunner;
	public List<Animator> SubAnimators = new List<Animator>();
	// How long the current action takes in seconds; below 0 when none is played.
	public float ActionPlayingTime = -1;
	public AthleteGameStat Stat = new AthleteGameStat();
	// The action being played, empty when moving or idle.
	public string Action = "";

	public override void Apply(EntityFrame frame) {
		base.Apply(frame);
		Stat.Champion = frame.Name;
		Stat.Kill = frame.Kill;
		Stat.Death = frame.Death;
		Stat.Assist = frame.Assist;
		Stat.Dealing = frame.Dealing;
		Stat.Damaged = frame.Damaged;
		Stat.Healing = frame.Healing;
		ActionPlayingTime = frame.ActionTime;
		if (frame.Action == Action) return;
		Action = frame.Action;
		var state = Action == "" ? "Idle" : Action;
		foreach (var animator in GetComponentsInChildren<Animator>(true)) {
			animator.Play(state);
		}
	}
}
