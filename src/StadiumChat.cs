using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A fan's line in the stadium intro: one of the key's lines (key[0], key[1], ...) cheering one of
/// the teams, floating up and fading out.
/// </summary>
public class StadiumChat : MonoBehaviour {
	public I18nLabel Text;
	public float LifeTime = 3;

	public void Init(List<TeamInfo> teams, string key) {
		var team = teams[Random.Range(0, teams.Count)];
		Text.text = $"{key}[{Random.Range(0, I18n.Info.Table.GetSize(key))}]";
		Text.SetBuildParam(new Dictionary<string, string> { { "team", team.Name } });
		StartCoroutine(Float());
	}

	IEnumerator Float() {
		var start = transform.localPosition;
		yield return UIAnimations.Ease(0, 1, EasingFunction.Ease.Linear, LifeTime, t => {
			transform.localPosition = new Vector3(start.x, start.y + 50 * t, 0);
			Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, 1 - t);
		});
		Destroy(gameObject);
	}
}
