using SFB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A screen where a coach picks a team logo and a hair style (the profile or the new career).</summary>
public interface IProfilePanel
{
	void Select(int data);
	void SelectHair(int data);
	void AddLogo(int count);
	void UpdatePage();
}

/// <summary>Shows a team logo: a built-in symbol or a custom drawn one.</summary>
public class TeamLogoImage : MonoBehaviour
{
	public Image Image;

	public void Init(Sprite logo)
	{
		Image.sprite = logo;
	}
}

/// <summary>
/// One button of the logo page: a symbol (a positive index is built in, a negative one is the
/// coach's custom logo counted from the end), or the button that adds a custom logo.
/// </summary>
public class NewGameSymbolSelector : MonoBehaviour
{
	public TeamLogoConfig LogoConfig;
	public TeamLogoImage Logo;
	public GameObject Selected;
	public GameObject AddCustom;

	IProfilePanel Panel;
	int Index;
	bool IsCustomButton;

	public void Init(IProfilePanel panel, int index, int selected)
	{
		Panel = panel;
		Index = index;
		IsCustomButton = false;
		var custom = CommonStore.Data.CustomLogos;
		bool exists = index > 0 ? index < LogoConfig.Symbol.Count : custom.Count + index >= 0;
		gameObject.SetActive(exists);
		if (!exists) return;
		AddCustom.SetActive(false);
		Logo.gameObject.SetActive(true);
		Logo.Init(index > 0 ? LogoConfig.Symbol[index] : custom[custom.Count + index].Logo);
		Selected.SetActive(index == selected);
	}

	public void InitCustomButton(IProfilePanel panel)
	{
		Panel = panel;
		IsCustomButton = true;
		gameObject.SetActive(true);
		AddCustom.SetActive(true);
		Logo.gameObject.SetActive(false);
		Selected.SetActive(false);
	}

	public void OnClick()
	{
		if (IsCustomButton) AddCustomLogo();
		else Panel.Select(Index);
	}

	/// <summary>Lets the coach choose an image file and adds it as a custom logo.</summary>
	void AddCustomLogo()
	{
		var paths = StandaloneFileBrowser.OpenFilePanel("", "", "png", false);
		if (paths == null || paths.Length == 0 || paths[0] == "") return;
		CommonStore.Data.AddLogo(paths[0]);
		CommonStore.Save();
		Panel.AddLogo(1);
		Panel.UpdatePage();
	}
}

/// <summary>One button of the hair page.</summary>
public class NewGameHairSelector : MonoBehaviour
{
	public HairConfig HairConfig;
	public Image Hair;
	public GameObject Selected;

	IProfilePanel Panel;
	int Index;

	public void Init(IProfilePanel panel, int index, int selected)
	{
		Panel = panel;
		Index = index;
		gameObject.SetActive(index < HairConfig.Hairs.Count);
		if (index >= HairConfig.Hairs.Count) return;
		Hair.sprite = HairConfig.Hairs[index];
		Selected.SetActive(index == selected);
	}

	public void OnClick()
	{
		Panel.SelectHair(Index);
	}
}
