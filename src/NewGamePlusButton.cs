/*
 * Shows this button only once the NewGamePlus pref is above 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGamePlusButton : MonoBehaviour
{
	void Start() {
		this.gameObject.SetActive(FileHandler.GetPrefsInt("NewGamePlus", 0) > 0);
	}
}
