using System;
using System.Collections.Generic;
using System.Linq;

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

    // Fills the winners and prizes from the finished competition. A title is worth ten matches'
    // gold and an item of the competition's level, second place half the gold and an item a level
    // lower, the most kills and the most assists two matches' gold each.
    public void CreateSeasonResult(Competition competition)
    {
        var gold = competition.Info.GoldBase;
        this.Winner = competition.Winner;
        this.Second = competition.Second;
        var kill = competition.PlayerResults.OrderByDescending(p => p.Kill).First().Athlete;
        var assist = competition.PlayerResults.OrderByDescending(p => p.Assist).First().Athlete;
        this.MostKill = kill;
        this.MostKillTeam = kill.Team;
        this.MostAssist = assist;
        this.MostAssistTeam = assist.Team;

        this.WinnerGold = gold * 10;
        this.SecondGold = gold * 5;
        this.KillGold = gold * 2;
        this.AssistGold = gold * 2;
        var level = Math.Clamp(competition.Info.Level, 1, 4);
        (this.WinnerItemType, this.WinnerItemID) = Item(level);
        (this.SecondItemType, this.SecondItemID) = Item(Math.Max(1, level - 1));
    }

    static (int, int) Item(int level)
    {
        var item = Store.Global.Config.Items.SelectMany(i => i).Where(i => i.Level == level).ToList().RandomSelect(new UnityRandom());
        return (item.Type, item.ID);
    }
}
