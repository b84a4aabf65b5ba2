/*
 * Combines a no-patch choice with the patch frequency. Button 0 turns off Panel.MultiData.IsPatch,
 * and any button n above 0 turns patches on with PatchTerm value n-1. Hover text, the guest label
 * and the guest description all apply this same one-step offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailTermOption : LeagueDetailOptions
{
    protected override string OnHover(int idx)
    {
        if(idx == 0) return I18n.Info.Table.Get("multiplayer.league.detail.desc.no_patch");
        // Shifts by one so that button 1 maps to enum value 0; for example, button 2 reads
        // PatchTerm value 1.
        switch((PatchTerm)(idx - 1))
        {
            case PatchTerm.Rarely :
                return I18n.Info.Table.Get("game_plus.term.rarely.contents");
            case PatchTerm.Normal :
                return I18n.Info.Table.Get("game_plus.term.normal.contents");
            case PatchTerm.Often :
                return I18n.Info.Table.Get("game_plus.term.often.contents");
        }
        return "";
    }

    protected override void InitGuest()
    {
        if(!Panel.MultiData.IsPatch)
        {
            Guest.GetComponent<I18nLabel>().text = "multiplayer.league.detail.no_patch";
            return;
        }
        switch(Panel.PlusData.Term)
        {
            case PatchTerm.Rarely:
                Guest.GetComponent<I18nLabel>().text = "game_plus.term.rarely.title";
                break;
            case PatchTerm.Normal:
                Guest.GetComponent<I18nLabel>().text = "game_plus.term.normal.title";
                break;
            case PatchTerm.Often:
                Guest.GetComponent<I18nLabel>().text = "game_plus.term.often.title";
                break;
        }
    }

    public override void InitGuestDesc()
    {
        if(!Panel.MultiData.IsPatch)
        {
            Panel.Desc.text = OnHover(0);
            return;
        }
        Panel.Desc.text = OnHover((int)Panel.PlusData.Term + 1);
    }

    protected override void OnSelect(int idx)
    {
        Panel.MultiData.IsPatch = idx != 0;
        // Returns before touching Term, so the previous frequency is kept for when patches are
        // turned on again.
        if(idx == 0) return;
        Panel.PlusData.Term = (PatchTerm)(idx - 1);
    }
}
