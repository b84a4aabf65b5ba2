using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The result of a set: who won, the teams and the sets won so far; its button closes the set
/// (MatchHandler.CloseMatch). In a network game it closes when the server says the set ended.
/// </summary>
public class MatchResultPanel : MonoBehaviour {
	public MatchHandler Handler;
	public GameObject Win;
	public GameObject Lose;
	public Image BlueLogo;
	public Image RedLogo;
	public Text BlueName;
	public Text RedName;
	public Text Score;

	bool IsPlayerWin;

	public void Init(bool isPlayerWin, TeamInfo blue, TeamInfo red, int blueMatch, int redMatch) {
		IsPlayerWin = isPlayerWin;
		gameObject.SetActive(true);
		Win.SetActive(isPlayerWin);
		Lose.SetActive(!isPlayerWin);
		BlueLogo.sprite = blue.Logo;
		RedLogo.sprite = red.Logo;
		BlueName.text = blue.Name;
		RedName.text = red.Name;
		Score.text = $"{blueMatch} : {redMatch}";
	}

	public void Process() {
		if (!gameObject.activeSelf) return;
		gameObject.SetActive(false);
		Handler.CloseMatch(IsPlayerWin);
	}

	// The server's word closes the set whether or not the panel shows yet (the host's own report can
	// come back before EndMatch shows it).
	public void MultiProcess() {
		Handler.CloseMatch(IsPlayerWin);
	}
}
