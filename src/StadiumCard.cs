using UnityEngine;
using UnityEngine.UI;

/// <summary>An athlete's card flipped up in the stadium intro: name and stats.</summary>
public class StadiumCard : MonoBehaviour {
	public I18nLabel Name;
	public Text Attack;
	public Text Defence;

	public void Run(Athlete athlete, bool show) {
		gameObject.SetActive(show);
		Name.text = athlete.Name;
		Attack.text = $"{athlete.Attack}";
		Defence.text = $"{athlete.Defence}";
		StartCoroutine(UIAnimations.Ease(0, 1, EasingFunction.Ease.EaseOutExpo, 0.3f, s => transform.localScale = new Vector3(s, 1, 1)));
	}
}
