using System;
using System.Collections.Generic;
using System.Linq;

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
        var sets = Store.Global.Query<GameStat>(g => g.ChampStat.Any(c => c.AthleteID == athlete.ID));
        var stats = sets.Select(g => (Set: g, Stat: g.ChampStat.Find(c => c.AthleteID == athlete.ID).Stat));
        var ranks = new List<ChampionRankStat>();
        foreach (var played in stats.GroupBy(p => p.Stat.Champion))
        {
            int picks = played.Count();
            // Bans count the athlete's sets that banned the champion.
            int bans = sets.Count(g => g.BlueBan.Contains(played.Key) || g.RedBan.Contains(played.Key));
            ranks.Add(new ChampionRankStat
            {
                Name = played.Key,
                PickCount = picks,
                BanCount = bans,
                WinRate = played.Count(p => p.Set.WinTeam == (p.Set.BlueTeam == athlete.Team ? TeamType.Blue : TeamType.Red)) / (float)picks,
                Rate = played.Sum(p => p.Stat.Kill + p.Stat.Assist) / Math.Max(1f, played.Sum(p => p.Stat.Death)),
                BanpickRate = (picks + bans) / (float)sets.Count,
                AverDeal = played.Sum(p => p.Stat.Dealing) / (float)picks,
                AverHeal = played.Sum(p => p.Stat.Healing) / (float)picks,
                AverTank = played.Sum(p => p.Stat.Damaged) / (float)picks,
            });
        }
        return ranks.OrderByDescending(r => r.PickCount).ThenByDescending(r => r.WinRate).ThenBy(r => config.GetChampionIndex(r.Name)).ToList();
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
