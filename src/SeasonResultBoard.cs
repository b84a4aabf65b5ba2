using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// SeasonResultScene: the season's result that TodayData.SetSeasonResult kept for the player's
/// team (the winner and runner-up, the top killer and assister with their prizes, the teams
/// promoted and relegated); its button saves the career and returns to the in-game scene.
/// </summary>
public class SeasonResultBoard : MonoBehaviour {
	public string InGameScene = "InGameScene";
	public I18nLabel Title;
	public I18nLabel Winner;
	public I18nLabel Second;
	public I18nLabel MostKill;
	public I18nLabel MostAssist;
	public I18nLabel Promote;
	public I18nLabel Demote;

	void Start() {
		var result = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).LastResult;
		var items = Store.Global.Config.Items;
		Set(Title, "in_game.season_result.title", ("season", result.Season.ToString()), ("league", result.Name));
		Set(Winner, "in_game.season_result.winner", ("team", result.Winner.Name), ("gold", result.WinnerGold.ToString()), ("item", items[result.WinnerItemType][result.WinnerItemID].Key));
		Set(Second, "in_game.season_result.second", ("team", result.Second.Name), ("gold", result.SecondGold.ToString()), ("item", items[result.SecondItemType][result.SecondItemID].Key));
		Set(MostKill, "in_game.season_result.kill", ("athlete", result.MostKill.Name), ("team", result.MostKillTeam.Name), ("gold", result.KillGold.ToString()));
		Set(MostAssist, "in_game.season_result.assist", ("athlete", result.MostAssist.Name), ("team", result.MostAssistTeam.Name), ("gold", result.AssistGold.ToString()));
		// The lowest league relegates no one and the highest promotes no one; a tournament does neither.
		Promote.gameObject.SetActive(result.Promote != null);
		Demote.gameObject.SetActive(result.Demote != null);
		if (result.Promote != null) {
			Set(Promote, "in_game.season_result.promote", ("league", result.NextName), ("teams", string.Join(", ", result.Promote.Select(t => t.Name))));
		}
		if (result.Demote != null) {
			Set(Demote, "in_game.season_result.demote", ("league", result.PreName), ("teams", string.Join(", ", result.Demote.Select(t => t.Name))));
		}
	}

	static void Set(I18nLabel label, string key, params (string, string)[] param) {
		label.text = key;
		label.SetBuildParam(param.ToDictionary(p => p.Item1, p => p.Item2));
	}

	// The awards day moved the day on before loading this scene: the career is saved on that day. In
	// a multiplayer league the server saved it: each player goes back to the hub, whose next day
	// tells the server the player is done.
	public void Close() {
		if (!NetworkHandler.Instance.State.IsInGame()) {
			Store.Global.SaveFile();
		}
		SceneManager.LoadScene(InGameScene);
	}
}
