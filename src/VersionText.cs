/*
 * Shows "Ver " followed by the application version.
 */
using UnityEngine;
using UnityEngine.UI;
using Samoyed.UI;

public class VersionText : MonoBehaviour {
	private void Start() {
		GetComponent<Text>().text = "Ver " + Application.version;
	}
}
