using System;
using System.Collections;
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

	/// <summary>Shows each athlete's numbers of the set, then the lineup choice for the next one.</summary>
	public void Init(MatchSchedule schedule, GameStat stat, int set, bool isPlayerWin) {
		gameObject.SetActive(true);
		Setter.Set();
		ObjectPool.ClearChild(StatContainer);
		foreach (var s in stat.ChampStat) {
			Instantiate(StatPrefab, StatContainer).GetComponent<AthleteStatView>().Init(s.Stat);
		}
		StartCoroutine(Wait(Handler.InitSelect));
	}

	/// <summary>The lineup is chosen: the athletes go out to the next draft.</summary>
	public void AfterSelect(int playerCount) {
		StartCoroutine(Wait(() => {
			gameObject.SetActive(false);
			Handler.InitBanpick();
		}));
	}

	IEnumerator Wait(System.Action next) {
		yield return new WaitForSeconds(1f);
		next();
	}
}
