using System.Linq;
using UnityEngine;

/// <summary>
/// The hub's reminders, set up once the day's news is read: what waits for the player today
/// (a match, a recruit, items, facilities), each a badge on its menu.
/// </summary>
public class NotificationHandler : MonoBehaviour
{
    public GameObject MatchBadge;
    public GameObject RecruitBadge;
    public GameObject ItemBadge;
    public GameObject FacilityBadge;

    /// <summary>
    /// Today's fixture not yet played; a recruit's result to see; items got or crafted; an
    /// upgrade open (its prerequisites done) that the gold pays for.
    /// </summary>
    public void Init()
    {
        int index = NetworkHandler.PlayerIndex;
        var today = Store.Global.Get<TodayData>(index);
        MatchBadge.SetActive(Store.Global.QuerySingle<MatchSchedule>(s => (s.BlueTeam?.ID == index || s.RedTeam?.ID == index)
            && !s.IsPlaying && s.Date.Season == today.Time.Season && s.Date.Day == today.Time.Day) != null);
        RecruitBadge.SetActive(today.Recruits.Any(r => r.NowState == RecruitInfo.State.Result || r.NeedCheck));
        ItemBadge.SetActive(today.ItemGet.Count > 0 || today.Makings.Any(m => m.State == MakingState.Done));
        FacilityBadge.SetActive(Store.Global.Config.Upgrades.Any(u => !u.IsDone(index) && u.OkPre(index) && u.Cost <= today.Gold));
    }
}
