using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shown when a competition fixture ends: the competition's standings after it; its button
/// advances the day, saves and returns to the in-game scene.
/// </summary>
public class MatchRankBoard : MonoBehaviour {
	public string InGameScene = "InGameScene";
	public Transform Container;
	public GameObject RowPrefab;

	public void Init() {
		gameObject.SetActive(true);
		ObjectPool.ClearChild(Container);
		var competition = Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex).Participating;
		foreach (var team in competition.Teams.OrderBy(competition.GetRank)) {
			var result = competition.GetMatchResult(team);
			Instantiate(RowPrefab, Container).GetComponentInChildren<Text>().text =
				$"{competition.GetRank(team)}. {team.Name} {result.Win}-{result.Lose} ({result.WinSet - result.LoseSet:+#;-#;+0})";
		}
	}

	public void Close() {
		if (!gameObject.activeSelf) return;
		gameObject.SetActive(false);
		// In a multiplayer league the server moves the day on once every player is done.
		if (NetworkHandler.Instance.State.IsInGame()) {
			NetworkHandler.Instance.SendToServer(new EndLeagueScenePacket { State = MultiLeagueState.Match });
			return;
		}
		// A hidden object runs no coroutine: the platform object (kept across scenes) runs the rest.
		NetworkHandler.Instance.StartCoroutine(CloseRoutine());
	}

	// The day's other fixtures were played when the match started (MatchHandler.Init): the day
	// moves on, the career is saved and the hub loads.
	IEnumerator CloseRoutine() {
		TodayData.ToNext(default(UnityRandom));
		yield return BackWorker.RunInBackground(() => Store.Global.SaveFile());
		SceneManager.LoadScene(InGameScene);
	}
}
