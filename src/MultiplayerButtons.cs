/*
 * Drives the multiplayer menu. Opening it swaps the focus-stack top for this panel and refreshes
 * the profile area. The area shows either the stored team, coach and account name, or a
 * new-profile prompt when no profile has been set up.
 */
using Samoyed.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MultiplayerButtons : MonoBehaviour {
	public TeamLogoConfig LogoConfig;
	public HairConfig HairConfig;
	
	public CanvasGroup Buttons;
	
	public GameObject NewProfile;
	public GameObject MultiButtons;
	public GameObject MultiplayProfile;
	
	public Text SteamID;
	public Text TeamName;
	public Text CoachName;
	public Image CoachHair;
	public Image TeamLogo;
	
	public void Open() {
		// Replaces the menu on top of the focus stack instead of stacking on it; Close reverses
		// this by restoring Buttons.
		FocusStack.Pop();
		FocusStack.Push(GetComponent<CanvasGroup>());
		UpdateProfile();
		if (InputHandler.IsPad) {
			GetComponent<UIElement>().TriggerFocus();
		}
	}

	public void OpenLobbyList() {
		SceneManager.LoadScene("RoomListScene");
	}

	public void UpdateProfile()
	{
		if (CommonStore.Data.IsInitProfile)
		{
			NewProfile.SetActive(false);
			MultiButtons.SetActive(true);
			MultiplayProfile.SetActive(true);

			SteamID.text = SDK.Matchmaking.Name;
			TeamName.text = CommonStore.Data.TeamName;
			CoachName.text = CommonStore.Data.CoachName;
			TeamLogo.sprite = CommonStore.Data.TeamLogo.Logo;
			// CoachHair is used as an index into HairConfig.Hairs.
			CoachHair.sprite = this.HairConfig.Hairs[CommonStore.Data.CoachHair];
		}
		else
		{
			NewProfile.SetActive(true);
			MultiButtons.SetActive(false);
			MultiplayProfile.SetActive(false);
		}
	}

	public void Close() {
		FocusStack.Pop();
		FocusStack.Push(Buttons);
	}
}
