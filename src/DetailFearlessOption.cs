/*
 * Lets the lobby owner pick the fearless ban-pick mode, stored as the button index cast to
 * FearlessMode in Panel.BanpickData.Mode. The ApplyRound option is shown or hidden to match the
 * mode. Each selection also calls SetChampionUse on whichever lobby is assigned, and guests see a
 * title key for the current mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailFearlessOption : LeagueDetailOptions
{
    /// <summary>
    /// Companion option that is visible only while the mode is not None; its own choice is applied
    /// again whenever this option makes it visible.
    /// </summary>
    public LeagueDetailOptions ApplyRound;
    public LeagueLobby Lobby;
    public SingleMatchLobby SingleLobby;
    protected override string OnHover(int idx)
    {
        switch((FearlessMode)idx)
        {
            case FearlessMode.None :
                return I18n.Info.Table.Get("game_plus.banpick.classic.contents");
            case FearlessMode.Soft :
                return I18n.Info.Table.Get("game_plus.banpick.fearless_soft.contents");
            case FearlessMode.Hard :
                return I18n.Info.Table.Get("game_plus.banpick.fearless_hard.contents");
        }
        // Any index outside the three modes yields an empty description.
        return "";
    }

    protected override void InitGuest()
    {
        switch(Panel.BanpickData.Mode)
        {
            case FearlessMode.None:
                Guest.GetComponent<I18nLabel>().text = "game_plus.banpick.classic.title";
                break;
            case FearlessMode.Soft:
                Guest.GetComponent<I18nLabel>().text = "game_plus.banpick.fearless_soft.title";
                break;
            case FearlessMode.Hard:
                Guest.GetComponent<I18nLabel>().text = "game_plus.banpick.fearless_hard.title";
                break;
        }
        if(Panel.BanpickData.Mode == FearlessMode.None)
        {
            ApplyRound.gameObject.SetActive(false);
            return;
        }
        ApplyRound.gameObject.SetActive(true);
    }

    public override void InitGuestDesc()
    {
        Panel.Desc.text = OnHover((int)Panel.BanpickData.Mode);
    }

    protected override void OnSelect(int idx)
    {
        Panel.BanpickData.Mode = (FearlessMode)idx;
        // Only the lobby references assigned in the scene are called; either one may be left
        // empty.
        if(Lobby)
            Lobby.SetChampionUse("Total");
        if(SingleLobby)
            SingleLobby.SetChampionUse("Total");
        if(Panel.BanpickData.Mode == FearlessMode.None)
        {
            ApplyRound.gameObject.SetActive(false);
            return;
        }
        ApplyRound.gameObject.SetActive(true);
        // Re-selects ApplyRound's current index so its OnSelect writes its value again once the
        // option is shown.
        ApplyRound.Select(ApplyRound.Selected);
    }
}
