using System;
using System.Collections.Generic;
using System.Linq;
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
	protected readonly List<Athlete> Selected = new List<Athlete>();

	TeamInfo Team => Schedule.BlueTeam.ID == NetworkHandler.PlayerIndex ? Schedule.BlueTeam : Schedule.RedTeam;

	public void Init(MatchSchedule schedule, int set) {
		Schedule = schedule;
		gameObject.SetActive(true);
		var first = Team.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).ToList();
		Selected.Clear();
		Selected.AddRange(first.Take(schedule.PlayerCount));
		ObjectPool.ClearChild(Container);
		foreach (var athlete in first) {
			Instantiate(SlotPrefab, Container).GetComponent<AthleteInfoSlot>().Init(athlete);
		}
		Refresh();
	}

	/// <summary>Adds the athlete to the lineup, or takes it out.</summary>
	public void Toggle(Athlete athlete) {
		if (!Selected.Remove(athlete)) {
			if (Selected.Count >= Schedule.PlayerCount) return;
			Selected.Add(athlete);
		}
		// The chosen play first, in the order chosen; the others keep theirs.
		var team = Team;
		team.Athletes = Selected.Concat(team.Athletes.Where(a => !Selected.Contains(a))).ToList();
		Refresh();
	}

	void Refresh() {
		Count.text = "match.select.count";
		Count.SetBuildParam(new Dictionary<string, string> { { "count", $"{Selected.Count}" }, { "need", $"{Schedule.PlayerCount}" } });
	}
}
