/*
 * Turns the Worlds object on only for offline play, when today's match involving team 0 is a
 * round-3 tournament match; with any network state other than None it leaves Worlds as it is.
 */
using UnityEngine;

public class StadiumView : MonoBehaviour
{
    public GameObject Worlds;

    void Start()
    {
        var network = GameObject.FindGameObjectWithTag("NetworkHandler").GetComponent<NetworkHandler>();
        if (network.State != NetworkConnectState.None)
            return;
        var today = Store.Global.Get<TodayData>(0);
        var schedule = Store.Global.QuerySingle<MatchSchedule>(s =>
            (s.BlueTeam?.ID == 0 || s.RedTeam?.ID == 0)
            && s.Date.Season == today.Time.Season
            && s.Date.Day == today.Time.Day);
        Worlds.SetActive(schedule?.Competition is Tournament && schedule?.Round == 3);
    }
}
