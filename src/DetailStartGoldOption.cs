/*
 * Holds the starting gold in Panel.MultiData.StartGold; here the selected "index" is the gold
 * amount itself, entered through a text field rather than chosen with buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailStartGoldOption : LeagueDetailOptions
{
    public ConsoleInputField Text;
    protected override string OnHover(int idx)
    {
        return I18n.Info.Table.Get("multiplayer.league.detail.desc.gold");
    }

    public void HoverTrigger()
    {
        Panel.Desc.text = OnHover(0);
    }

    protected override void InitGuest()
    {
        Guest.GetComponent<Text>().text = $"{Panel.MultiData.StartGold}";
    }

    public override void InitGuestDesc()
    {
        HoverTrigger();
    }

    protected override void OnSelect(int idx)
    {
        Panel.MultiData.StartGold = idx;
        Text.SetTextWithoutNotify($"{idx}");
    }

    public void OnEndInput()
    {
        int value;
        // Unparsable input keeps the current gold, and the result is clamped to 0 through 100000,
        // so 250000 becomes 100000.
        if(!int.TryParse(Text.text, out value)) value = Panel.MultiData.StartGold;
        Select(Mathf.Clamp(value, 0, 100000));
    }
}
