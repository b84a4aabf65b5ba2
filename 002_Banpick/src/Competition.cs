using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One team's record in a competition: matches won and lost, and the sets within them.
/// </summary>
[Serializable]
public class MatchResult
{
    public TeamInfo Team;
    public int Win;
    public int Lose;
    public int WinSet;
    public int LoseSet;
}

/// <summary>
/// An athlete's totals: in a competition, or (Athlete.Result) over the athlete's career.
/// </summary>
[Serializable]
public class PlayerResult
{
    public Athlete Athlete;
    public int Deal;
    public int Heal;
    public int Tank;
    public int Kill;
    public int Assist;
    public int Death;
    public int Set;
}

/// <summary>
/// A season's league or tournament: its teams, their records and, once IsEnd, its winner and
/// runner-up.
/// </summary>
[Serializable]
public abstract class Competition : Savable
{
    public LeagueInfo Info;
    public int Season;
    public List<TeamInfo> Teams = new List<TeamInfo>();
    public int BanpickDepth;
    public bool IsEnd;
    public TeamInfo Winner;
    public TeamInfo Second;
    public List<MatchResult> MatchResults = new List<MatchResult>();
    public List<PlayerResult> PlayerResults = new List<PlayerResult>();

    // Gives every team an empty record.
    public void Init()
    {
        this.MatchResults = this.Teams.Select(t => new MatchResult { Team = t }).ToList();
        this.PlayerResults = new List<PlayerResult>();
    }

    /// <summary>
    /// The fixtures of the competition; round is how many times each pair of teams meets.
    /// </summary>
    public abstract List<MatchSchedule> CreateSchedule(IRandomInterface rand, int round);

    public MatchResult GetMatchResult(TeamInfo team)
    {
        return this.MatchResults.Find(r => r.Team == team);
    }

    // 1 is first.
    public abstract int GetRank(TeamInfo team);

    // An athlete who leaves the team leaves the competition's player records.
    public void RemovePlayer(Athlete athlete)
    {
        this.PlayerResults.RemoveAll(p => p.Athlete == athlete);
    }

    public void ResetPlayerResults(List<PlayerResult> results)
    {
        this.PlayerResults = results;
    }
}

/// <summary>
/// The top teams of a league's table meet in knockout matches that decide the final ranks.
/// </summary>
[Serializable]
public class Playoff
{
    public List<TeamInfo> Teams;
    public List<TeamInfo> ResultRank;
    public List<MatchSchedule> Schedules;
}

/// <summary>
/// A round-robin league of one LeagueInfo in one season, with an optional playoff after it.
/// </summary>
[Serializable]
public class League : Competition
{
    public Playoff Playoff;

    public override List<MatchSchedule> CreateSchedule(IRandomInterface rand, int round)
    {
        throw new NotImplementedException();
    }

    public override int GetRank(TeamInfo team)
    {
        throw new NotImplementedException();
    }

    // The teams that move up to the next league.
    public List<TeamInfo> GetPromoted()
    {
        throw new NotImplementedException();
    }

    // The teams that move down to the previous league.
    public List<TeamInfo> GetDemoted()
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// A knockout tournament (the worlds), made from a TournamentInfo's four seeds.
/// </summary>
[Serializable]
public class Tournament : Competition
{
    public override List<MatchSchedule> CreateSchedule(IRandomInterface rand, int round)
    {
        throw new NotImplementedException();
    }

    public override int GetRank(TeamInfo team)
    {
        throw new NotImplementedException();
    }
}
