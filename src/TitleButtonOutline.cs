/*
 * Every frame, reads the language pref (default "en"). The outline is 1 unit for Korean and
 * English and 0.5 for all other languages.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UI = UnityEngine.UI;

public class TitleButtonOutline : MonoBehaviour {
	private void Update() {
		var lang = FileHandler.GetPrefsString("Language", "en");
		if (lang == "ko" || lang == "en")
			this.GetComponent<NicerOutline>().effectDistance = new Vector2(1, 1);
		else
			this.GetComponent<NicerOutline>().effectDistance = new Vector2(0.5f, 0.5f);
	}
}
