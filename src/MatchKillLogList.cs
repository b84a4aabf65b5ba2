using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The kill feed of a set: a line per kill the view reports, the oldest dropped past MaxCount.</summary>
public class MatchKillLogList : MonoBehaviour {
	public GameObject LogPrefab;
	public int MaxCount = 5;

	readonly List<GameObject> Logs = new List<GameObject>();

	public void Init(GameView view) {
		Clear();
		view.Subscribe<KillEvent>(Add);
	}

	void Add(KillEvent e) {
		var log = Instantiate(LogPrefab);
		log.transform.SetParent(transform, false);
		log.GetComponentInChildren<Text>().text = $"{e.Killer} > {e.Victim}";
		Logs.Add(log);
		if (Logs.Count > MaxCount) {
			Destroy(Logs[0]);
			Logs.RemoveAt(0);
		}
	}

	public void Clear() {
		foreach (var log in Logs) {
			if (log) Destroy(log);
		}
		Logs.Clear();
	}
}
