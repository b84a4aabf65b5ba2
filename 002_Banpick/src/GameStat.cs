using System;
using System.Collections.Generic;

/// <summary>
/// The record of one played set: teams, kills (scores), bans and picks, the winning side and each
/// athlete's numbers.
/// </summary>
[Serializable]
public class GameStat : Savable
{
    public MatchSchedule Schedule;
    public int Season;
    public int Day;
    public int Set;
    public TeamInfo BlueTeam;
    public TeamInfo RedTeam;
    public int BlueScore;
    public int RedScore;
    public TeamType WinTeam;
    public List<string> BlueBan = new List<string>();
    public List<string> RedBan = new List<string>();
    public List<string> BluePick = new List<string>();
    public List<string> RedPick = new List<string>();
    public List<AthleteMatchStat> ChampStat = new List<AthleteMatchStat>();

    /// <summary>
    /// The champions the athlete has played, best first, from the stored sets.
    /// </summary>
    public static List<ChampionRankStat> GetChampionRanks(GameConfig config, Athlete athlete)
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// The record of a scrim (a simulated practice set) of team TeamID.
/// </summary>
[Serializable]
public class ScrimStat : Savable
{
    public int TeamID;
}
