/*
 * Maps a two-button choice onto Panel.MultiData.IsExpand, where button 0 clears the flag and any
 * other index sets it, and guests see a label derived from that flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailExpandOption : LeagueDetailOptions
{
    protected override string OnHover(int idx)
    {
        if(idx == 0) return I18n.Info.Table.Get("multiplayer.league.detail.desc.no_expand");

        return I18n.Info.Table.Get("multiplayer.league.detail.desc.expand");
    }

    protected override void InitGuest()
    {
        if(Panel.MultiData.IsExpand)
            Guest.GetComponent<I18nLabel>().text = "multiplayer.league.detail.expand";
        else Guest.GetComponent<I18nLabel>().text = "multiplayer.league.detail.no_expand";
    }

    public override void InitGuestDesc()
    {
        // Turns the flag back into index 0 or 1 so guests read the same text the owner sees on
        // hover.
        Panel.Desc.text = OnHover(Panel.MultiData.IsExpand ? 1 : 0);
    }

    protected override void OnSelect(int idx)
    {
        Panel.MultiData.IsExpand = idx != 0;
    }
}
