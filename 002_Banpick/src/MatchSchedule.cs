using System;
using System.Collections.Generic;

/// <summary>
/// One fixture: two teams meet on Date and play sets until one has NeedWin. Once played,
/// IsPlaying is set and the scores hold the sets (BlueScore, RedScore) and kills won.
/// </summary>
[Serializable]
public class MatchSchedule : Savable
{
    public int Round;
    public SeasonTime Date;
    public TeamInfo BlueTeam;
    public TeamInfo RedTeam;
    public int NeedWin;
    public int PlayerCount;
    public Competition Competition;
    public EventMatchData EventMatch;
    public string MatchInfoKey;
    public Dictionary<string, string> MatchInfoParams;

    public bool IsPlaying;
    // How far the fixture has been played, 0 to 1.
    public float Progress;
    public int BlueScore;
    public int RedScore;
    public int BlueKill;
    public int RedKill;

    // The round's text, MatchInfoKey in the current language with MatchInfoParams filled in.
    public string MatchInfo
    {
        get { throw new NotImplementedException(); }
    }

    public TeamInfo Winner => this.BlueScore > this.RedScore ? this.BlueTeam : this.RedTeam;

    /// <summary>
    /// Records the finished fixture; team 1 is the blue team the match started with.
    /// </summary>
    public void ApplyMatchResult(int team1Set, int team2Set, int team1Kill, int team2Kill)
    {
        throw new NotImplementedException();
    }

    // Adds one set's numbers of an athlete to the competition's and the athlete's records.
    public void ApplyPlayerResult(Game game, AthleteGameStat stat, Athlete athlete)
    {
        throw new NotImplementedException();
    }

    // Teams and the competition go by ID; an undecided team is -1.
    public static explicit operator MatchScheduleData(MatchSchedule s)
    {
        return new MatchScheduleData
        {
            Round = s.Round,
            Date = s.Date,
            MatchInfoKey = s.MatchInfoKey,
            MatchInfoParams = s.MatchInfoParams,
            BlueTeam = s.BlueTeam?.ID ?? -1,
            RedTeam = s.RedTeam?.ID ?? -1,
            PlayerCount = s.PlayerCount,
            NeedWin = s.NeedWin,
            Competition = s.Competition?.ID ?? -1,
        };
    }
}

/// <summary>
/// The fixture of a practice match, played when the day has no fixture of the player's team.
/// </summary>
[Serializable]
public class PracticeMatchSchedule : MatchSchedule
{
}
