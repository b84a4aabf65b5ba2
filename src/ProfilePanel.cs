/*
 * A Unity panel where the player picks a team logo and a coach hair, enters team and coach names,
 * and saves them into CommonStore.Data. Symbol encodes the logo choice: a positive value indexes
 * LogoConfig.Symbol, and a negative one counts back from the end of CommonStore.Data.CustomLogos.
 * UpdatePage and UpdateHair redraw paged selector grids from SymbolPage and HairPage and hand each
 * selector this panel. Open pushes the panel's CanvasGroup onto FocusStack and Close pops it, so
 * the two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Samoyed.UI;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;

public class ProfilePanel : MonoBehaviour, IProfilePanel
{
	public Config Config;
	public TeamLogoConfig LogoConfig;
	public HairConfig HairConfig;
	public InputHandler Input;
	public TeamLogoImage Logo;
	public Text LeftPage, RightPage;
	public GameObject Left, Right;
	public Text TeamName;
	
	public Image HairImage;
	public Text CoachName;
	public Text LeftHairPage, RightHairPage;
	public GameObject LeftHairButton, RightHairButton;
	
	public List<NewGameSymbolSelector> Symbols;
	public List<NewGameHairSelector> Hairs;
	public MultiplayerButtons MultiButtons;
	public I18nLabel UpdateButton;
	
	private int SymbolPage;
	private int HairPage;
	public int Hair;
	public int Symbol;

	public GameObject RemoveSlot;
	public void LeftSymbol()
	{
		if (SymbolPage == 0) return;
		SymbolPage--;
		UpdatePage();
	}
	
	public void RightSymbol()
	{
		// Another page exists while (SymbolPage + 1) times the slot count is below the built-in
		// plus custom logo count. With 8 slots, 20 built-in and 3 custom logos, page 2 gives 24,
		// which is not below 23, so page 3 is refused.
		if ((SymbolPage + 1) * Symbols.Count >= LogoConfig.Symbol.Count + CommonStore.Data.CustomLogos.Count) return;
		SymbolPage++;
		UpdatePage();
	}

	public void RemoveCustomLogo()
	{
		if (Symbol >= 0) return;

		// Removes the selected custom logo at CustomLogos.Count + Symbol and then reselects. With
		// 3 logos and Symbol -3, the first logo is removed and Symbol becomes -2, the new first.
		// Removing the only logo leaves Symbol at 0, which falls back to built-in symbol 1.
		CommonStore.Data.RemoveLogo(CommonStore.Data.CustomLogos.Count + Symbol);
		if (CommonStore.Data.CustomLogos.Count + Symbol < 0)
		{
			Symbol = -CommonStore.Data.CustomLogos.Count;
		}
		if (CommonStore.Data.CustomLogos.Count + Symbol >= CommonStore.Data.CustomLogos.Count)
			Select(1);
		else
			Select(Symbol);
	}
	
	public void UpdatePage()
	{
		RemoveSlot.SetActive(Symbol < 0);

		Logo.Init(CommonStore.Data.TeamLogo.Logo);
		LeftPage.text = string.Format("{0}", SymbolPage);
		RightPage.text = string.Format("{0}", SymbolPage + 2);

		Left.SetActive(SymbolPage != 0);
		Right.SetActive(((SymbolPage + 1) * Symbols.Count < LogoConfig.Symbol.Count + CommonStore.Data.CustomLogos.Count));

		// Slot index 0 is the custom-logo button, and indices 1 to CustomLogos.Count become Symbol
		// values -1, -2 and so on. Later indices map to built-in symbols after that count is
		// subtracted. With 3 custom logos, index 2 gives -2 (CustomLogos[1]) and index 4 gives
		// built-in symbol 1.
		for (int i = 0; i < Symbols.Count; i++)
		{
			int index = SymbolPage * Symbols.Count + i;
			if (index == 0)
			{
				Symbols[i].InitCustomButton(this);
			} 
			else if (index <= CommonStore.Data.CustomLogos.Count) 
			{
				Symbols[i].Init(this, -index, Symbol);
			}
			else
			{
				Symbols[i].Init(this, index - CommonStore.Data.CustomLogos.Count, Symbol);
			}
		}
	}
	
	public void Select(int data)
	{
		Symbol = data;

		// A built-in symbol is wrapped in a new CustomLogoData, while a negative Symbol takes the
		// stored custom logo object itself.
		if (Symbol > 0)
			CommonStore.Data.TeamLogo = new CustomLogoData(LogoConfig.Symbol[Symbol]);
		else
			CommonStore.Data.TeamLogo = CommonStore.Data.CustomLogos[CommonStore.Data.CustomLogos.Count + Symbol];
		UpdatePage();
	}
	
	public void LeftHair()
	{
		if (HairPage == 0) return;
		HairPage--;
		UpdateHair();
	}
	
	public void RightHair()
	{
		if ((HairPage + 1) * Hairs.Count >= HairConfig.Hairs.Count) return;
		HairPage++;
		UpdateHair();
	}
	
	private void UpdateHair()
	{
		this.HairImage.sprite = HairConfig.Hairs[Hair];
		LeftHairPage.text = string.Format("{0}", HairPage);
		RightHairPage.text = string.Format("{0}", HairPage + 2);
		LeftHairButton.SetActive(HairPage != 0);
		RightHairButton.SetActive(((HairPage + 1) * Hairs.Count < HairConfig.Hairs.Count));
		for (int i = 0; i < Hairs.Count; i++)
		{
			// Hair indices are plain positions in HairConfig.Hairs with no custom slot, unlike the
			// symbol grid.
			Hairs[i].Init(this, HairPage * Hairs.Count + i, Hair);
		}
	}
	
	public void SelectHair(int data)
	{
		Hair = data;
		UpdateHair();
	}

	void Start()
	{
		// Every binding passes NoInputAct as its first callback and a panel action as its second;
		// UpdatePage and UpdateHair then draw both grids once.
		Input.BindButton(ButtonType.LB, (h) => NoInputAct(), LeftSymbol);
		Input.BindButton(ButtonType.RB, (h) => NoInputAct(), RightSymbol);
		Input.BindButton(ButtonType.LT, (h) => NoInputAct(), LeftHair);
		Input.BindButton(ButtonType.RT, (h) => NoInputAct(), RightHair);
		Input.BindButton(ButtonType.Y, (h) => NoInputAct(), UpdateProfile);
		Input.BindButton(ButtonType.View, (h) => NoInputAct(), Close);
		Input.BindButton(ButtonType.X, (h) => NoInputAct(), RemoveCustomLogo);
		UpdatePage();
		UpdateHair();
	}

	private bool NoInputAct()
	{
		// Searches all root objects of the active scene, inactive children included, and returns
		// false as soon as any ConsoleInputField reports focus.
		List<GameObject> roots = new List<GameObject>();
		SceneManager.GetActiveScene().GetRootGameObjects(roots);
		for (int it = 0; it < roots.Count; it++) 
		{
			var fields = roots[it].GetComponentsInChildren<ConsoleInputField>(true);
			foreach (ConsoleInputField c in fields)
			{
				if (c.isFocused)
				{
					return false;
				}
			}
		}
		return true;
	}

	public void UpdateProfile()
	{
		// Both names must be non-empty. The data is saved and MultiButtons refreshed before the
		// panel closes, and IsInitProfile makes the next Open label the button as a change.
		if (TeamName.text.Length == 0) return;
		if (CoachName.text.Length == 0) return;
		CommonStore.Data.TeamName = TeamName.text;
		CommonStore.Data.CoachName = CoachName.text;
		CommonStore.Data.CoachHair = Hair;
		CommonStore.Data.IsInitProfile = true;
		CommonStore.Save();
		MultiButtons.UpdateProfile();
		Close();
	}
	
	public void Open()
	{
		FocusStack.Push(GetComponent<CanvasGroup>());
		
		// With no logo data stored, built-in symbol 1 becomes the default.
		if (CommonStore.Data.TeamLogo?.RawData == null)
		{
			CommonStore.Data.TeamLogo = new CustomLogoData(LogoConfig.Symbol[1]);
		}
		TeamName.text = CommonStore.Data.TeamName;
		CoachName.text = CommonStore.Data.CoachName;
		SelectHair(CommonStore.Data.CoachHair);

		if (CommonStore.Data.IsInitProfile)
			UpdateButton.text = "multiplayer.profile.change";
		else
			UpdateButton.text = "multiplayer.profile.create";
		
		GetComponent<UIElement>().TriggerFocus();
	}
	
	public void AddLogo(int count)
	{
		// Subtracting count keeps CustomLogos.Count + Symbol unchanged when count logos are added
		// to the list, so a selected custom logo keeps its index.
		if (Symbol < 0)
			Symbol -= count;
	}
	
	public void Close()
	{
		FocusStack.Pop();
	}
}
