/*
 * Tracks per-team career statistics as named integer counters. The EndingStatistics handlers take
 * game-result and champion-use events and update the EventData stored in Store.Global at the
 * team's index, skipping teams that have none. EventData keeps the counters in a dictionary whose
 * update methods create missing keys.
 */
using System;
using System.Collections.Generic;

public class EndingStatistics : UnityEngine.MonoBehaviour {
    static EventData Saved(int index) {
        return Store.Global.Get<EventData>(index);
    }

    [SubscribeEvent]
    public static void CheckGameResult(GameResultEvent e) {
        if (Saved(e.MyTeam) == null) return;

        // Only strictly more kills counts as a win, so a tie goes to the loss branch. Each result
        // bumps its own streak, zeroes the other and raises the matching maximum. For example, a
        // win streak of 2 plus a win makes 3, and MaxWinStreak becomes at least 3.
        if (e.MyKill > e.EnemyKill) {
            Saved(e.MyTeam).Add("Ending/Win", 1);
            Saved(e.MyTeam).Add("Ending/WinStreak", 1);
            Saved(e.MyTeam).Set("Ending/LoseStreak", 0);
            Saved(e.MyTeam).Max("Ending/MaxWinStreak", Saved(e.MyTeam).GetInt("Ending/WinStreak"));
        } else {
            Saved(e.MyTeam).Add("Ending/Lose", 1);
            Saved(e.MyTeam).Add("Ending/LoseStreak", 1);
            Saved(e.MyTeam).Set("Ending/WinStreak", 0);
            Saved(e.MyTeam).Max("Ending/MaxLoseStreak", Saved(e.MyTeam).GetInt("Ending/LoseStreak"));
        }
        Saved(e.MyTeam).Max("Ending/MaxKill", e.MyKill);
    }

    [SubscribeEvent]
    public static void CheckChampUse(ChampUseEvent e) {
        if (Saved(e.Team) == null) return;

        if (e.IsWin) Saved(e.Team).Add("Ending/Champ/" + e.Name + "/Win", 1);
        else Saved(e.Team).Add("Ending/Champ/" + e.Name + "/Lose", 1);

        Saved(e.Team).Add("Ending/Champ/" + e.Name + "/Kill", e.Kill);
        Saved(e.Team).Add("Ending/Champ/" + e.Name + "/Assist", e.Assist);
        Saved(e.Team).Add("Ending/Champ/" + e.Name + "/Death", e.Death);
    }
}

[Serializable]
public class EventData : Savable {
    private readonly Dictionary<string, int> IntValue = new Dictionary<string, int>();

    public void Add(string key, int delta) {
        if (IntValue.ContainsKey(key)) {
            IntValue[key] += delta;
        } else {
            IntValue.Add(key, delta);
        }
    }

    public void Set(string key, int value) {
        if (IntValue.ContainsKey(key)) {
            IntValue[key] = value;
        } else {
            IntValue.Add(key, value);
        }
    }

    /// <summary>
    /// On a missing key the value is stored as is, even if it is negative.
    /// </summary>
    public void Max(string key, int value) {
        if (IntValue.ContainsKey(key)) {
            IntValue[key] = UnityEngine.Mathf.Max(IntValue[key], value);
        } else {
            IntValue.Add(key, value);
        }
    }

    /// <summary>
    /// Missing keys read as 0.
    /// </summary>
    public int GetInt(string key) {
        if (IntValue.ContainsKey(key)) {
            return IntValue[key];
        }

        return 0;
    }
}
