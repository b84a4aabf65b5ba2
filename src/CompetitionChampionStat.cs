using System;
using System.Collections.Generic;

/// <summary>
/// The champion statistics record of one competition, stored and synced beside it. It keeps only
/// its competition: no pick, ban or win count is kept or read yet.
/// </summary>
[Serializable]
public class CompetitionChampionStat : Savable
{
    public Competition Competition;

    public CompetitionChampionStat(Competition competition)
    {
        this.Competition = competition;
    }
}

/// <summary>
/// One champion's line in an athlete's champion ranking. Rates are fractions (0.5 is 50%); Rate is
/// (kill + assist) per death.
/// </summary>
public class ChampionRankStat
{
    public string Name;
    public int PickCount;
    public int BanCount;
    public float WinRate;
    public float BanpickRate;
    public float Rate;
    public float AverDeal;
    public float AverHeal;
    public float AverTank;
}
