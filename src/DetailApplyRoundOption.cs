/*
 * Option for which pre-round the ban-pick settings apply to. BanpickData.ApplyRound is 1-based
 * while option indices are 0-based: index 0 maps to round 1 and index 1 to round 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailApplyRoundOption : LeagueDetailOptions
{
    public LeagueLobby Lobby;
    public SingleMatchLobby SingleLobby;

    protected override string OnHover(int idx)
    {
        if (idx == 0)
        {
            return I18n.Info.Table.Get("game_plus.banpick_apply.pre1.contents");
        }

        if (idx == 1)
        {
            return I18n.Info.Table.Get("game_plus.banpick_apply.pre2.contents");
        }

        // Any index other than 0 or 1 has no description.
        return "";
    }

    protected override void InitGuest()
    {
        // An ApplyRound other than 1 or 2 leaves the guest label as it was.
        if (Panel.BanpickData.ApplyRound == 1)
        {
            Guest.GetComponent<I18nLabel>().text = "game_plus.banpick_apply.pre1.title";
        }
        if (Panel.BanpickData.ApplyRound == 2)
        {
            Guest.GetComponent<I18nLabel>().text = "game_plus.banpick_apply.pre2.title";
        }
    }

    public override void InitGuestDesc()
    {
        Panel.Desc.text = OnHover(Panel.BanpickData.ApplyRound - 1);
    }

    protected override void OnSelect(int idx)
    {
        Panel.BanpickData.ApplyRound = idx + 1;
        // Each lobby reference is checked separately, and any that is set has its champion use
        // reset to "Total".
        if (Lobby)
            Lobby.SetChampionUse("Total");
        if (SingleLobby)
            SingleLobby.SetChampionUse("Total");
    }
}
