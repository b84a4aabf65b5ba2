using UnityEngine;

/// <summary>An athlete walking from the entrance to its seat in the stadium intro.</summary>
public class StadiumAthlete : MonoBehaviour {
	public float WalkTime = 1.5f;

	public void Init(Athlete athlete, Vector3 goal) {
		Vector2 start = transform.localPosition;
		StartCoroutine(UIAnimations.Ease(0, 1, EasingFunction.Ease.Linear, WalkTime, t => transform.localPosition = Vector2.Lerp(start, goal, t)));
	}
}
