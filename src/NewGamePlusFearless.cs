/*
 * Picks the ban-pick mode: classic, soft fearless or hard fearless. The apply-round option is
 * shown only for the two fearless modes.
 */
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Generic.Dictionary<string, string>;
using String = System.String;

public class NewGamePlusFearless : NewGamePlusOptions {
	public NewGamePlusOptions ApplyRoundOption;

	protected override String OnHover(int idx) {
		switch (idx) {
			case 0: return I18n.Info.Table.Get("game_plus.banpick.classic.contents");
			case 1: return I18n.Info.Table.Get("game_plus.banpick.fearless_soft.contents");
			case 2: return I18n.Info.Table.Get("game_plus.banpick.fearless_hard.contents");
		}
		return "";
	}

	protected override void OnSelect(int idx) {
		switch (idx) {
			case 0:
				Panel.BanpickMode.Mode = FearlessMode.None;

				ApplyRoundOption.gameObject.SetActive(false);

				break;
			case 1:
				Panel.BanpickMode.Mode = FearlessMode.Soft;

				ApplyRoundOption.gameObject.SetActive(true);
				// Re-selecting the current apply-round choice writes its ApplyRound into
				// BanpickMode again once that option becomes visible.
				ApplyRoundOption.Select(ApplyRoundOption.Selected);

				break;
			case 2:
				Panel.BanpickMode.Mode = FearlessMode.Hard;

				ApplyRoundOption.gameObject.SetActive(true);
				ApplyRoundOption.Select(ApplyRoundOption.Selected);

				break;
		}
	}
}
