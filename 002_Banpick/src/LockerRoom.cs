using System;
using UnityEngine;

/// <summary>
/// Between sets: the last set's numbers and the lineup for the next; AfterSelect leads to the next
/// draft.
/// </summary>
public class LockerRoom : MonoBehaviour {
	public CameraSetter Setter;
	public MatchHandler Handler;
	public Transform StatContainer;
	public GameObject StatPrefab;

	public void Init(MatchSchedule schedule, GameStat stat, int set, bool isPlayerWin) {
		throw new NotImplementedException();
	}

	public void AfterSelect(int playerCount) {
		throw new NotImplementedException();
	}
}
