/*
 * Player-count options: button idx stores idx + 2, so the three buttons give 2, 3 and 4 players.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGamePlusPlayerCount : NewGamePlusOptions {
	protected override string OnHover(int idx) {
		switch (idx) {
			case 0: return I18n.Info.Table.Get("game_plus.start.two");
			case 1: return I18n.Info.Table.Get("game_plus.start.three");
			case 2: return I18n.Info.Table.Get("game_plus.start.four");
		}
		return "";
	}
	
	protected override void OnSelect(int idx) {
		Panel.Data.PlayerCount = idx + 2;
	}
}
