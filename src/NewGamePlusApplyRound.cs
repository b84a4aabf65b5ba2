/*
 * Two options decide the rounds that the fearless ban-pick applies to. Button 0 stores ApplyRound
 * 1, and button 1 stores 2.
 */
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Generic.Dictionary<string, string>;
using String = System.String;

public class NewGamePlusApplyRound : NewGamePlusOptions {
	protected override String OnHover(int idx) {
		switch (idx) {
			case 0: return I18n.Info.Table.Get("game_plus.banpick_apply.pre1.contents");
			case 1: return I18n.Info.Table.Get("game_plus.banpick_apply.pre2.contents");
		}
		return "";
	}

	protected override void OnSelect(int idx) {
		switch (idx) {
			case 0: Panel.BanpickMode.ApplyRound = 1; break;
			case 1: Panel.BanpickMode.ApplyRound = 2; break;
		}
	}
}
