/*
 * Holds the New Game Plus settings that the option rows write into. The Y button hands off to the
 * new-game panel.
 */
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;

public class NewGamePlusPanel : Ver2.PopupWindow {
	public Text Desc;
	public NewGamePanel Panel;
	public InputHandler Input;

	void Start() {
		Input.BindButton(ButtonType.Y, 0, Process);
	}

	public void Process() {
		// Removes this panel's CanvasGroup from the focus stack before the next panel opens.
		FocusStack.Pop(GetComponent<CanvasGroup>());
		Panel.Open();
	}

	/// <summary>
	/// NonSerialized keeps these out of Unity serialization, so each instance starts with fresh
	/// defaults.
	/// </summary>
	[System.NonSerialized]
	public GamePlusData Data = new GamePlusData();

	[System.NonSerialized]
	public BanpickModeData BanpickMode = new BanpickModeData();
}
