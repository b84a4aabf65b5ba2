/*
 * Turns a competition's GoldBase into a gold reward, rounded down by FloorToInt, and Apply adds
 * that gold to the current day's TodayData total.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using SFB;
using static Store;

[Serializable]
public class MatchReward {
    public int Gold;

    public MatchReward(int gold) {
        Gold = gold;
    }

    public void Apply() {
        // Each call adds the gold again, so Apply must run once per reward.
        var today = Global.Get<TodayData> ();
        today.Gold += Gold;
    }
}

[CreateAssetMenu (fileName = "MatchResultConfig", menuName = "Config/MatchResultConfig")]
public class MatchResultConfig : ScriptableObject {
    public MatchReward GetReward(CompetitionInfo competition, bool isWin) {
        var team = Global.Get<TeamInfo> ();
        return new MatchReward (Mathf.FloorToInt (competition.GoldBase));
    }
}
