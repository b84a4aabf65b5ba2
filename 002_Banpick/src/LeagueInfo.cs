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

    public virtual Competition CreateCompetition(int season)
    {
        throw new NotImplementedException();
    }
}
