/*
 * Each frame, sets the AudioSource volume from the preference stored under Key, defaulting to 50,
 * which becomes 0.5.
 */
using UnityEngine;

public class VolumeChanger : MonoBehaviour
{
	public string Key;
	void Update()
	{
		GetComponent<AudioSource>().volume = FileHandler.GetPrefsFloat(Key, 50) * 0.01f;
	}
}
