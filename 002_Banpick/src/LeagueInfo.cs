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
        var league = new League
        {
            Info = this,
            Season = season,
            Teams = new List<TeamInfo>(this.Teams),
            BanpickDepth = Store.Global.Config.Worlds.NormalBanpickDepth * this.Level / 4,
        };
        league.Init();
        return league;
    }
}
