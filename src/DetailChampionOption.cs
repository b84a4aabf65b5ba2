/*
 * Option for whether new champions are added and how they are patched. Index 0 means no new
 * champion. Any other index is cast straight to ChampionPatchType, so those indices must match the
 * enum's values. OnSelect keeps MultiData.AddNewChampion and PlusData.Champion in step, and the
 * guest label and description read them back in the same way.
 */
using UnityEngine;

public class DetailChampionOption : LeagueDetailOptions
{
    protected override string OnHover(int idx)
    {
        if (idx == 0)
        {
            return I18n.Info.Table.Get("multiplayer.league.detail.desc.no_new_champion");
        }

        // Enum values other than Random and RandomEvenly give an empty description.
        switch ((ChampionPatchType)idx)
        {
            case ChampionPatchType.Random:
                return I18n.Info.Table.Get("game_plus.champion.random.contents");
            
            case ChampionPatchType.RandomEvenly:
                return I18n.Info.Table.Get("game_plus.champion.random_evenly.contents");
            
            default:
                return "";
        }
    }

    protected override void InitGuest()
    {
        // The no-new-champion flag takes priority over the stored patch type.
        if (!Panel.MultiData.AddNewChampion)
        {
            Guest.GetComponent<I18nLabel>().text = "multiplayer.league.desc.no_new_champion";
            return;
        }

        switch (Panel.PlusData.Champion)
        {
            case ChampionPatchType.Random:
                Guest.GetComponent<I18nLabel>().text = "game_plus.champion.random.title";
                break;
            case ChampionPatchType.RandomEvenly:
                Guest.GetComponent<I18nLabel>().text = "game_plus.champion.random_evenly.title";
                break;
        }
    }

    public override void InitGuestDesc()
    {
        if (!Panel.MultiData.AddNewChampion)
        {
            Panel.Desc.text = OnHover(0);
            return;
        }

        Panel.Desc.text = OnHover((int)Panel.PlusData.Champion);
    }
    protected override void OnSelect(int idx)
    {
        // Index 0 clears AddNewChampion but still writes its cast value into PlusData.Champion.
        Panel.MultiData.AddNewChampion = idx != 0;
        Panel.PlusData.Champion = (ChampionPatchType)idx;
    }
}
