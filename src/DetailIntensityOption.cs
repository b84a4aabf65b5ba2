/*
 * Maps the button index directly onto PatchIntensity in Panel.PlusData.Intensity, with localized
 * contents for hover and a title key for guests. The guest description reuses the hover text by
 * casting the stored intensity back to an index.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailIntensityOption : LeagueDetailOptions
{
    protected override string OnHover(int idx)
    {
        switch((PatchIntensity)idx)
        {
            case PatchIntensity.Weak :
                return I18n.Info.Table.Get("game_plus.intensity.weak.contents");
            case PatchIntensity.Normal :
                return I18n.Info.Table.Get("game_plus.intensity.normal.contents");
            case PatchIntensity.Strong :
                return I18n.Info.Table.Get("game_plus.intensity.strong.contents");
        }
        // Indices that are not Weak, Normal or Strong give an empty description.
        return "";
    }

    protected override void InitGuest()
    {
        // A value outside the three cases leaves the guest label as it was.
        switch(Panel.PlusData.Intensity)
        {
            case PatchIntensity.Weak:
                Guest.GetComponent<I18nLabel>().text = "game_plus.intensity.weak.title";
                break;
            case PatchIntensity.Normal:
                Guest.GetComponent<I18nLabel>().text = "game_plus.intensity.normal.title";
                break;
            case PatchIntensity.Strong:
                Guest.GetComponent<I18nLabel>().text = "game_plus.intensity.strong.title";
                break;
        }
    }

    public override void InitGuestDesc()
    {
        Panel.Desc.text = OnHover((int)Panel.PlusData.Intensity);
    }

    protected override void OnSelect(int idx)
    {
        Panel.PlusData.Intensity = (PatchIntensity)idx;
    }
}
