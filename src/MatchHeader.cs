using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match screen's header: both teams, the kill score of the set, the sets won (as marks out of
/// the sets needed) and the round's text; it slides down into view for the draft.
/// </summary>
public class MatchHeader : MonoBehaviour {
	public Image BlueLogo;
	public Text BlueName;
	public Image RedLogo;
	public Text RedName;
	public Text BlueScore;
	public Text RedScore;
	public List<GameObject> BlueMatchMarks;
	public List<GameObject> RedMatchMarks;
	public Text SetInfo;
	public RectTransform RoundInfo;
	public GameObject Timer;

	public void InitTeam(TeamInfo blue, TeamInfo red) {
		BlueLogo.sprite = blue.Logo;
		BlueName.text = blue.Name;
		RedLogo.sprite = red.Logo;
		RedName.text = red.Name;
	}

	public void UpdateSetInfo(MatchSchedule match) {
		SetInfo.text = match.MatchInfo;
	}

	public void RebuildScore(int blue, int red) {
		BlueScore.text = $"{blue}";
		RedScore.text = $"{red}";
	}

	/// <summary>Shows winMatch marks a side, the first blue (red) of them lit.</summary>
	public void RebuildMatch(int winMatch, int blue, int red) {
		for (int i = 0; i < BlueMatchMarks.Count; i++) {
			BlueMatchMarks[i].SetActive(i < winMatch);
			BlueMatchMarks[i].GetComponent<Image>().color = i < blue ? Color.white : new Color(0.5f, 0.5f, 0.5f);
		}
		for (int i = 0; i < RedMatchMarks.Count; i++) {
			RedMatchMarks[i].SetActive(i < winMatch);
			RedMatchMarks[i].GetComponent<Image>().color = i < red ? Color.white : new Color(0.5f, 0.5f, 0.5f);
		}
	}

	public void MoveDown(float time) {
		var rect = GetComponent<RectTransform>();
		StartCoroutine(UIAnimations.Move(rect, rect.anchoredPosition, new Vector2(rect.anchoredPosition.x, 0), EasingFunction.Ease.EaseOutCirc, time));
	}

	/// <summary>Shows the seconds left of a draft turn; null hides the timer.</summary>
	public void ShowTime(int? seconds) {
		Timer.SetActive(seconds != null);
		Timer.GetComponent<Text>().text = $"{seconds}";
	}

	public void StartMatch() {
		Timer.SetActive(true);
		RoundInfo.gameObject.SetActive(true);
	}
}
