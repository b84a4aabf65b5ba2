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
		// In a multiplayer league the server moves the day on once every player is done.
		if (NetworkHandler.Instance.State.IsInGame()) {
			NetworkHandler.Instance.SendToServer(new EndLeagueScenePacket { State = MultiLeagueState.Match });
			gameObject.SetActive(false);
			return;
		}
		StartCoroutine(CloseRoutine());
	}

	// The day moves on once the day's other fixtures are played, as after a practice match.
	IEnumerator CloseRoutine() {
		var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);
		var team = Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex);
		while (Store.Global.Query<MatchSchedule>(m => m.Date.Season == today.Time.Season && m.Date.Day <= today.Time.Day
			&& !m.IsPlaying && m.BlueTeam != team && m.RedTeam != team).Count != 0) {
			yield return null;
		}
		TodayData.ToNext(default(UnityRandom));
		yield return BackWorker.RunInBackground(() => Store.Global.SaveFile());
		SceneManager.LoadScene(InGameScene);
	}
}
