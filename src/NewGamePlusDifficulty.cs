/*
 * Button index is cast to GameDifficulty, so buttons must follow enum order. Selecting one stores
 * that difficulty in the panel data.
 */
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Generic.Dictionary<string, string>;
using String = System.String;

public class NewGamePlusDifficulty : NewGamePlusOptions {
	protected override String OnHover(int idx) {
		var diff = (GameDifficulty)idx;
		switch (diff) {
			case GameDifficulty.Normal: return I18n.Info.Table.Get("game_plus.difficulty.normal.contents");
			case GameDifficulty.Hard: return I18n.Info.Table.Get("game_plus.difficulty.hard.contents");
			case GameDifficulty.Unfair: return I18n.Info.Table.Get("game_plus.difficulty.unfair.contents");
		}
		return "";
	}

	protected override void OnSelect(int idx) {
		Panel.Data.Difficulty = (GameDifficulty)idx;
	}
}
