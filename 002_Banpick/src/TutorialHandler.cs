using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match tutorial: the first time a step of the match is reached (intro, athlete select,
/// draft, swap, game) its pages are shown before the step goes on; once seen, or when the career
/// has played it, the step goes on at once.
/// </summary>
public class TutorialHandler : MonoBehaviour {
	public GameObject AfterIntroPage;
	public GameObject SelectPage;
	public GameObject BanpickPage;
	public GameObject SwapPage;
	public GameObject GamePage;

	System.Action Next;

	public void AfterIntro(System.Action next) {
		Show(AfterIntroPage, next);
	}

	public void Select(System.Action next) {
		Show(SelectPage, next);
	}

	public void Banpick(System.Action next) {
		Show(BanpickPage, next);
	}

	// The swap page points at the player's side, blue or red.
	public void Swap(bool isBlue, System.Action next) {
		SwapPage.transform.localScale = new Vector3(isBlue ? 1 : -1, 1, 1);
		Show(SwapPage, next);
	}

	public void Game(System.Action next) {
		Show(GamePage, next);
	}

	/// <summary>Shows the page unless the tutorial was already played, then runs next when it is closed.</summary>
	void Show(GameObject page, System.Action next) {
		throw new NotImplementedException();
	}

	/// <summary>The page's close button.</summary>
	public void Close() {
		throw new NotImplementedException();
	}
}
