using System;
using System.Collections.Generic;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The new career's form: team name, coach name, logo and hair. Create builds the world through
/// GameData.CreateNewGame (with the New Game+ choices when that panel led here), which saves the
/// new slot, and loads the in-game scene.
/// </summary>
public class NewGamePanel : MonoBehaviour, IProfilePanel
{
	public Config Config;
	public TeamLogoConfig LogoConfig;
	public HairConfig HairConfig;
	public NewGamePlusPanel PlusPanel;
	public InputField TeamName;
	public InputField CoachName;
	public TeamLogoImage Logo;
	public Image HairImage;
	public List<NewGameSymbolSelector> Symbols;
	public List<NewGameHairSelector> Hairs;
	public string InGameScene = "InGameScene";

	public int Symbol = 1;
	public int Hair;
	bool WithPlus;

	/// <summary>Opened by the New Game+ panel: the career takes that panel's choices.</summary>
	public void Open()
	{
		Show(true);
	}

	/// <summary>Opened by the title's New Game button: a plain career.</summary>
	public void OpenNew()
	{
		Show(false);
	}

	void Show(bool withPlus)
	{
		WithPlus = withPlus;
		FocusStack.Push(GetComponent<CanvasGroup>(), true);
		UpdatePage();
		UpdateHair();
		if (InputHandler.IsPad) GetComponent<UIElement>().TriggerFocus();
	}

	public void Close()
	{
		FocusStack.Pop();
	}

	public void Select(int data)
	{
		Symbol = data;
		UpdatePage();
	}

	public void SelectHair(int data)
	{
		Hair = data;
		UpdateHair();
	}

	public void AddLogo(int count)
	{
		if (Symbol < 0) Symbol -= count;
	}

	public void UpdatePage()
	{
		var custom = CommonStore.Data.CustomLogos;
		Logo.Init(Symbol > 0 ? LogoConfig.Symbol[Symbol] : custom[custom.Count + Symbol].Logo);
		for (int i = 0; i < Symbols.Count; i++)
		{
			if (i == 0) Symbols[i].InitCustomButton(this);
			else if (i <= custom.Count) Symbols[i].Init(this, -i, Symbol);
			else Symbols[i].Init(this, i - custom.Count, Symbol);
		}
	}

	void UpdateHair()
	{
		HairImage.sprite = HairConfig.Hairs[Hair];
		for (int i = 0; i < Hairs.Count; i++)
		{
			Hairs[i].Init(this, i, Hair);
		}
	}

	/// <summary>
	/// Starts the career with the form's choices (both names needed) in a new slot, which becomes
	/// the recent one, and loads the in-game scene.
	/// </summary>
	public void Create()
	{
		if (TeamName.text.Length == 0 || CoachName.text.Length == 0) return;
		string path = $"slot_{DateTime.UtcNow.Ticks}.{Store.Ext}";
		FileHandler.SetPrefsString("RecentPlaying", path);
		var rand = RandomWrapper.Create();
		Store.Global = new Store(Config, path, rand, false);
		var custom = CommonStore.Data.CustomLogos;
		var team = new TeamInfo
		{
			NameKey = TeamName.text,
			Symbol = Symbol,
			CustomLogo = Symbol > 0 ? null : custom[custom.Count + Symbol],
		};
		GameData.CreateNewGame(team, CoachName.text, Hair, Config, HairConfig, rand,
			WithPlus ? PlusPanel.Data : null, WithPlus ? PlusPanel.BanpickMode : null);
		SceneManager.LoadScene(InGameScene);
	}
}
