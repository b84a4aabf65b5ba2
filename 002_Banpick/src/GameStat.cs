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
        var ranks = new List<ChampionRankStat>();
        foreach (var set in sets)
        {
            var stat = set.ChampStat.Find(c => c.AthleteID == athlete.ID).Stat;
            var rank = ranks.Find(r => r.Name == stat.Champion);
            if (rank == null)
            {
                rank = new ChampionRankStat { Name = stat.Champion };
                ranks.Add(rank);
            }
            bool blue = set.BlueTeam == athlete.Team;
            rank.PickCount++;
            rank.WinRate += set.WinTeam == (blue ? TeamType.Blue : TeamType.Red) ? 1 : 0;
            rank.Rate += stat.Kill + stat.Assist;
            rank.BanpickRate += stat.Death;
            rank.AverDeal += stat.Dealing;
            rank.AverTank += stat.Damaged;
        }
        // The sums become rates and means; bans count the athlete's sets that banned the champion.
        foreach (var rank in ranks)
        {
            rank.BanCount = sets.Count(g => g.BlueBan.Contains(rank.Name) || g.RedBan.Contains(rank.Name));
            rank.WinRate /= rank.PickCount;
            rank.Rate /= Math.Max(1f, rank.BanpickRate);
            rank.BanpickRate = (rank.PickCount + rank.BanCount) / (float)sets.Count;
            rank.AverDeal /= rank.PickCount;
            rank.AverTank /= rank.PickCount;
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
