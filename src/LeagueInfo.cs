using System;
using System.Collections.Generic;

/// <summary>
/// A league that lasts across seasons: its name and level, its teams (changed by promotion and
/// relegation) and its rewards. Each season it makes a new Competition.
/// </summary>
[Serializable]
public class LeagueInfo : Savable
{
    public string Name;
    public int Symbol;
    public List<TeamInfo> Teams = new List<TeamInfo>();
    public int Level;
    public int GoldBase;
    public int MaterialBase;
    public RangeInfo Sponser;
    public int MaxFirstCount;

    // The league's search depth for the AI's drafts grows with its level, up to the worlds'.
    public virtual Competition CreateCompetition(int season)
    {
        return Fill(new League(), season, Store.Global.Config.Worlds.NormalBanpickDepth * this.Level / 4);
    }

    // The competition of this league's teams in the season, each with an empty record.
    protected Competition Fill(Competition competition, int season, int banpickDepth)
    {
        competition.Info = this;
        competition.Season = season;
        competition.Teams = new List<TeamInfo>(this.Teams);
        competition.BanpickDepth = banpickDepth;
        competition.Init();
        return competition;
    }
}
