using System;
using System.Collections.Generic;

/// <summary>
/// A team's end of season: the competition it played, its winner and runner-up, the top killer
/// and assister, their prizes, and the teams promoted into NextName and relegated into PreName.
/// </summary>
[Serializable]
public class SeasonResult
{
    public int Season;
    public Competition Competition;
    public string Name;
    public string PreName;
    public string NextName;
    public int PlayerCount;
    public List<TeamInfo> Promote;
    public List<TeamInfo> Demote;

    public TeamInfo Winner;
    public TeamInfo Second;
    public Athlete MostKill;
    public TeamInfo MostKillTeam;
    public Athlete MostAssist;
    public TeamInfo MostAssistTeam;

    public int WinnerGold;
    public int WinnerItemType;
    public int WinnerItemID;
    public int SecondGold;
    public int SecondItemType;
    public int SecondItemID;
    public int KillGold;
    public int AssistGold;

    // Fills the winners and prizes from the finished competition.
    public void CreateSeasonResult(Competition competition)
    {
        throw new NotImplementedException();
    }
}
