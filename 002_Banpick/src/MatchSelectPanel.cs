using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Before a set: the player chooses which athletes play it (the first team) and in what order;
/// the choice is kept in the team's athlete list, where the draft reads it.
/// </summary>
public class MatchSelectPanel : MonoBehaviour {
	public Transform Container;
	public GameObject SlotPrefab;
	public I18nLabel Count;

	protected MatchSchedule Schedule;
	protected int Set;
	protected readonly List<Athlete> Selected = new List<Athlete>();

	public void Init(MatchSchedule schedule, int set) {
		throw new NotImplementedException();
	}

	/// <summary>Adds the athlete to the lineup, or takes it out.</summary>
	public void Toggle(Athlete athlete) {
		throw new NotImplementedException();
	}
}
