/*
 * Button index is cast to PatchTerm, so buttons must follow enum order. Selecting one stores how
 * often patches occur.
 */
using UnityEngine;
using UnityEngine.UI;
using String = System.String;

public class NewGamePlusTerm : NewGamePlusOptions {
	protected override String OnHover(int idx) {
		var type = (PatchTerm)idx;
		switch (type) {
			case PatchTerm.Rarely: return I18n.Info.Table.Get("game_plus.term.rarely.contents");
			case PatchTerm.Normal: return I18n.Info.Table.Get("game_plus.term.normal.contents");
			case PatchTerm.Often: return I18n.Info.Table.Get("game_plus.term.often.contents");
		}
		return "";
	}

	protected override void OnSelect(int idx) {
		Panel.Data.Term = (PatchTerm)idx;
	}
}
