/*
 * Lets the lobby owner step the league level through 1 to 4 with Left and Right, storing it in
 * Panel.MultiData.LeagueLevel and showing its localized name in Option. Unlike the base class, it
 * adds no click listeners or focus highlights, and it rewrites the guest text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailGetOption : LeagueDetailOptions
{
    public Text Option;
    protected override string OnHover(int idx)
    {
        return I18n.Info.Table.Get("multiplayer.league.detail.desc.get");
    }

    /// <summary>
    /// Replaces the base Start: X still resets, but no button listeners are added, and the default
    /// is selected even for guests and loaded games.
    /// </summary>
    protected override void Start()
    {
        Input.BindButton(ButtonType.X, 0, () =>{
            ResetValue();
        });
        Buttons = Container.GetComponentsInChildren<Button>();
        Init();
        Select(DefaultOption);
    }

    protected override void InitGuest()
    {
        Guest.GetComponent<Text>().text = GetOption(Panel.MultiData.LeagueLevel);
    }

    public override void InitGuestDesc()
    {
        HoverTrigger();
    }

    protected override void Update()
    {
        Container.gameObject.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");
        Guest.SetActive(!NetworkHandler.Instance.IsLobbyOwner || NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False");
        InitGuest();
    }

    public override void Select(int idx)
    {
        this.Selected = idx;
        OnSelect(idx);
    }

    public void HoverTrigger()
    {
        Panel.Desc.text = OnHover(0);
    }

    string GetOption(int level)
    {
        switch(level)
        {
            case 1:
                return I18n.Info.Table.Get("league.amateur");
            case 2:
                return I18n.Info.Table.Get("league.semi_pro");
            case 3:
                return I18n.Info.Table.Get("league.pro2");
            case 4:
                return I18n.Info.Table.Get("league.pro");
        }
        // Levels outside 1 to 4 give null text.
        return null;
    }

    protected override void OnSelect(int idx)
    {
        Panel.MultiData.LeagueLevel = idx;
        Option.text = GetOption(idx);
    }

    public void Left()
    {
        int i = Selected - 1;
        // Wraps around, so Left from 1 goes to 4, and Right from 4 goes back to 1.
        if(i < 1) i = 4;
        Select(i);
    }

    public void Right()
    {
        int i = Selected + 1;
        if(i > 4) i = 1;
        Select(i);
    }
}
