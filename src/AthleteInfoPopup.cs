/*
 * Shows one team's logo, its name in a localized label, its current gold and a slot for each of
 * its athletes. Open(id) stores the team id before opening, and OpenInternal looks up both the
 * TeamInfo and the TodayData by that same id.
 */
using Samoyed.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AthleteInfoPopup : Ver2.PopupWindow
{
    public Image Logo;
    public I18nLabel Name;
    public Text Gold;
    public Transform Container;
    
    public GameObject SlotPrefab;

    int TeamID;
    public void Open(int id)
    {
        TeamID = id;
        Open();
    }

    protected override void OpenInternal()
    {
        base.OpenInternal();
        TeamInfo team = Store.Global.Get<TeamInfo>(TeamID);
        TodayData today = Store.Global.Get<TodayData>(TeamID);
        
        Logo.sprite = team.Logo;
        Name.SetBuildParam(new Dictionary<string, string>()
        {
            { "team", team.Name }
        });
        Gold.text = $"{today.Gold}";

        var athletes = team.Athletes;
        // Clears the old slots first so that reopening for another team doesn't pile up slots.
        ObjectPool.ClearChild(Container);
        foreach (var ath in athletes)
        {
            var go = Instantiate(SlotPrefab);
            go.GetComponent<Ver2.AthleteBrief>().Init(ath);
            // Passing false keeps the prefab's own local layout instead of its world position.
            go.transform.SetParent(Container, false);
        }
    }
}
