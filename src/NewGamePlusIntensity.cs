/*
 * Button index is cast to PatchIntensity, so buttons must follow enum order. Selecting one stores
 * that intensity in the panel data.
 */
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Generic.Dictionary<string, string>;
using String = System.String;

public class NewGamePlusIntensity : NewGamePlusOptions {
	protected override String OnHover(int idx) {
		var intensity = (PatchIntensity)idx;
		switch (intensity) {
			case PatchIntensity.Weak: return I18n.Info.Table.Get("game_plus.intensity.weak.contents");
			case PatchIntensity.Normal: return I18n.Info.Table.Get("game_plus.intensity.normal.contents");
			case PatchIntensity.Strong: return I18n.Info.Table.Get("game_plus.intensity.strong.contents");
		}
		return "";
	}

	protected override void OnSelect(int idx) {
		Panel.Data.Intensity = (PatchIntensity)idx;
	}
}
