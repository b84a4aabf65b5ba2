/*
 * Fills one ranking row from a champion's stats, taking the face sprite from the SpriteRenderer on
 * the configured view prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using Samoyed.UI;

public class ChampStatSlot : MonoBehaviour
{
    public Config Config;
    public UILayoutConfig Layout;
    public Text Rank;

    public Image Face;

    public Text Name;
    public Text WinRate;

    public Text Pick;
    public Text Ban;

    public Text BanpickRate;

    public Text Rate;
    public Text Deal;
    public Text Tank;
    public Text Heal;

    public void Init(int rank, ChampionRankStat stat)
    {
        var view = Config.GetEntityViewInfo(stat.Name);

        Rank.text = rank.ToString();

        var pref = view.ViewPrefab;
        Face.sprite = pref.GetComponent<SpriteRenderer>().sprite;
        Name.text = "champion." + stat.Name.ToEnLower();
        // Rates are fractions, so 0.534 shows as "53.4%"; the color comes from the layout config
        // for the same fraction.
        WinRate.text = string.Format("{0:0.0}%", stat.WinRate * 100);
        WinRate.color = Layout.GetWinRateColor(stat.WinRate);
        Pick.text = stat.PickCount.ToString();

        // The Ban text is optional, and an unassigned field is skipped.
        if (Ban)
        {
            Ban.text = stat.BanCount.ToString();
        }

        BanpickRate.text = string.Format("{0:0.0}%", stat.BanpickRate * 100);
        // Two decimals plus a ratio suffix, so 2.5 shows as "2.50:1"; the averages below round to
        // whole numbers, so 1234.6 gives "1235".
        Rate.text = string.Format("{0:0.00}:1", stat.Rate);
        Deal.text = stat.AverDeal.ToString("0");
        Tank.text = stat.AverTank.ToString("0");
        Heal.text = stat.AverHeal.ToString("0");
    }
}
