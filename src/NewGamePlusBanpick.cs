/*
 * Ban-pick time options in steps of 10. Button idx is labelled with idx*10 and stores it as
 * BanpickTime, so button 3 gives 30.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Generic.Dictionary<string, string>;
using String = System.String;

public class NewGamePlusBanpick : NewGamePlusOptions {
	protected override void OnInit(int idx, GameObject button) {
		var label = button.transform.Find("Text").GetComponent<I18nLabel>();
		var param = new Hashtable()
		{
			{ "time", $"{idx*10}" }
		};
		label.SetBuildParam(param);
	}

	protected override void OnSelect(int idx) {
		Panel.Data.BanpickTime = idx* 10;
	}

	protected override String OnHover(int idx) {
		// Button 0 means a time of zero and has its own description text.
		if (idx == 0)
			return I18n.Info.Table.Get("game_plus.time.empty.contents");
		var s = new I18nString("game_plus.time.contents", I18n.Info.Table);
		var param = new Hashtable()
		{
			{ "time", $"{idx*10}" }
		};
		return s.Build(param);
	}
}
