/*
 * Easing curves map progress, clamped to 0..1, onto 0..1, and the Ease coroutine feeds a callback
 * along one curve frame by frame; Move applies that to a RectTransform's anchored position.
 */
using System.Collections;
using UnityEngine;

/// <summary>Easing curves by name, each mapping 0..1 to 0..1.</summary>
public static class EasingFunction {
	public enum Ease {
		Linear,
		EaseOutExpo,
		EaseOutCirc,
		EaseInOutQuint,
	}

	public static float Evaluate(Ease ease, float t) {
		t = Mathf.Clamp(t, 0f, 1f);
		switch (ease) {
			case Ease.EaseOutExpo:
				// The formula gives 1 - 2^-10 at t = 1, so the end is pinned to exactly 1.
				return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
			case Ease.EaseOutCirc:
				return Mathf.Sqrt(1 - (t - 1) * (t - 1));
			case Ease.EaseInOutQuint:
				return t < 0.5f ? 16 * t * t * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 5) / 2;
			default:
				return t;
		}
	}
}

/// <summary>Coroutines that tween a value or a RectTransform over time along an easing curve.</summary>
public static class UIAnimations {
	public static IEnumerator Ease(float from, float to, EasingFunction.Ease ease, float duration, System.Action<float> apply) {
		for (float time = 0; time < duration; time += Time.deltaTime) {
			apply(from + (to - from) * EasingFunction.Evaluate(ease, time / duration));
			yield return null;
		}
		// The loop's last step stays below the end, and a zero duration skips the loop, so this
		// applies the exact final value.
		apply(to);
	}

	public static IEnumerator Move(RectTransform rect, Vector2 from, Vector2 to, EasingFunction.Ease ease, float duration) {
		return Ease(0, 1, ease, duration, t => rect.anchoredPosition = Vector2.Lerp(from, to, t));
	}
}
