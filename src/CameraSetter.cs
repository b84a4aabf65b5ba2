using UnityEngine;

/// <summary>Moves the main camera to this setter's place and size (the stadium, the field, the locker room).</summary>
public class CameraSetter : MonoBehaviour {
	public Camera Camera;
	public float Size = 5;

	public void Set() {
		var cam = Camera ? Camera : Camera.main;
		cam.transform.position = transform.position;
		cam.orthographicSize = Size;
	}
}
