using Samoyed.UI;
using UnityEngine;

/// <summary>
/// The match tutorial: the first time a step of the match is reached (intro, athlete select,
/// draft, swap, game) its pages are shown before the step goes on; once seen (a "Tutorial.<page>"
/// pref), or when the career has played it (TodayData.IsPlayTutorial, or no career), the step goes
/// on at once.
/// </summary>
public class TutorialHandler : MonoBehaviour {
	public GameObject AfterIntroPage;
	public GameObject SelectPage;
	public GameObject BanpickPage;
	public GameObject SwapPage;
	public GameObject GamePage;

	System.Action Next;
	GameObject Page;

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
		var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);
		if (today == null || today.IsPlayTutorial || FileHandler.GetPrefsInt("Tutorial." + page.name) > 0) {
			next();
			return;
		}
		Page = page;
		Next = next;
		var group = page.GetComponent<CanvasGroup>();
		if (group) FocusStack.Push(group, true);
		else page.SetActive(true);
	}

	/// <summary>The page's close button.</summary>
	public void Close() {
		if (!Page) return;
		FileHandler.SetPrefsInt("Tutorial." + Page.name, 1);
		var group = Page.GetComponent<CanvasGroup>();
		if (group && FocusStack.Top == group) FocusStack.Pop();
		else Page.SetActive(false);
		var next = Next;
		Page = null;
		Next = null;
		next();
	}
}
