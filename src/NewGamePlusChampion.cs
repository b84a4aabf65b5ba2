/*
 * Maps each button index directly onto ChampionPatchType, so button order must follow the enum
 * order. Selecting a button stores that type in the panel data.
 */
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Generic.Dictionary<string, string>;
using String = System.String;

public class NewGamePlusChampion : NewGamePlusOptions {
	protected override String OnHover(int idx) {
		var type = (ChampionPatchType)idx;
		switch (type) {
			case ChampionPatchType.Classic: return I18n.Info.Table.Get("game_plus.champion.classic.contents");
			case ChampionPatchType.Random: return I18n.Info.Table.Get("game_plus.champion.random.contents");
			case ChampionPatchType.RandomEvenly: return I18n.Info.Table.Get("game_plus.champion.random_evenly.contents");
			case ChampionPatchType.Total: return I18n.Info.Table.Get("game_plus.champion.total.contents");
		}
		return "";
	}

	protected override void OnSelect(int idx) {
		Panel.Data.Champion = (ChampionPatchType)idx;
	}
}
