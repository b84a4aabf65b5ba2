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

    /// <summary>
    /// Records a finished fixture: both teams' matches and sets, then what follows from it (the
    /// next round, a playoff, the end).
    /// </summary>
    public virtual void ApplyMatch(MatchSchedule schedule)
    {
        Record(schedule.BlueTeam, schedule.BlueScore, schedule.RedScore);
        Record(schedule.RedTeam, schedule.RedScore, schedule.BlueScore);
        NetworkHandler.Instance.BroadcastToClient(new SyncMatchResultPacket { ID = this.ID, Result = this.MatchResults });
    }

    void Record(TeamInfo team, int win, int lose)
    {
        var r = GetMatchResult(team);
        if (win > lose) r.Win++; else r.Lose++;
        r.WinSet += win;
        r.LoseSet += lose;
    }

    protected void End(TeamInfo winner, TeamInfo second)
    {
        this.IsEnd = true;
        this.Winner = winner;
        this.Second = second;
        NetworkHandler.Instance.BroadcastToClient(new SyncCompetitionResultPacket { ID = this.ID, Winner = winner.ID, Second = second.ID });
    }

    protected MatchSchedule NewSchedule(int round, int day, TeamInfo blue, TeamInfo red, int needWin, string key, string param, int value)
    {
        return new MatchSchedule
        {
            Round = round,
            Date = new SeasonTime(this.Season, day),
            BlueTeam = blue,
            RedTeam = red,
            NeedWin = needWin,
            PlayerCount = Store.Global.Get<TodayData>(0).PlayerCount,
            Competition = this,
            MatchInfoKey = key,
            MatchInfoParams = new Dictionary<string, string> { { param, value.ToString() } },
        };
    }
}

/// <summary>
/// The top teams of a league's table meet in knockout matches that decide the final ranks: the
/// two lowest meet first and each winner meets the next team up (on red), until the final against
/// the first. ResultRank holds the decided ranks (index 0 is first, null until decided).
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
/// Fixtures follow the calendar of TodayData.StartSeason: the first half from day 7, the second
/// half after the six-day break.
/// </summary>
[Serializable]
public class League : Competition
{
    const int StartDay = 7;
    const int BreakDays = 6;
    // Teams that move up (the top) and down (the bottom) between leagues each season.
    const int MoveCount = 2;
    // At most five teams (four match days before the settlement) play the playoff.
    const int MaxPlayoffTeams = 5;

    public Playoff Playoff;

    public override List<MatchSchedule> CreateSchedule(IRandomInterface rand, int round)
    {
        var teams = new List<TeamInfo>(this.Teams);
        rand.Shuffle(teams);
        if (teams.Count % 2 == 1)
        {
            teams.Add(null);
        }
        int n = teams.Count;
        int half = (this.Teams.Count - 1) * round / 2;
        var list = new List<MatchSchedule>();
        // The circle method: the first team stays, the others turn one place each round; every
        // other cycle swaps the sides.
        for (int k = 0; k < (n - 1) * round; k++)
        {
            for (int i = 0; i < n / 2; i++)
            {
                var blue = teams[i];
                var red = teams[n - 1 - i];
                if (blue == null || red == null)
                {
                    continue;
                }
                if ((k % (n - 1) + i + k / (n - 1)) % 2 == 1)
                {
                    (blue, red) = (red, blue);
                }
                int day = StartDay + k + (k >= half ? BreakDays : 0);
                list.Add(NewSchedule(k + 1, day, blue, red, 2, "match.league", "round", k + 1));
            }
            teams.Insert(1, teams[n - 1]);
            teams.RemoveAt(n);
        }
        return list;
    }

    public override int GetRank(TeamInfo team)
    {
        int rank = this.Playoff?.ResultRank.IndexOf(team) ?? -1;
        return rank >= 0 ? rank + 1 : Table().IndexOf(team) + 1;
    }

    // The regular season's table: wins, then set difference, then sets won, then team strength.
    List<TeamInfo> Table()
    {
        return this.MatchResults.OrderByDescending(r => r.Win).ThenByDescending(r => r.WinSet - r.LoseSet)
            .ThenByDescending(r => r.WinSet).ThenByDescending(r => r.Team.Stat).Select(r => r.Team).ToList();
    }

    // The teams that move up to the next league.
    public List<TeamInfo> GetPromoted()
    {
        return this.Teams.OrderBy(GetRank).Take(MoveCount).ToList();
    }

    // The teams that move down to the previous league.
    public List<TeamInfo> GetDemoted()
    {
        return this.Teams.OrderBy(GetRank).Skip(this.Teams.Count - MoveCount).ToList();
    }

    public override void ApplyMatch(MatchSchedule schedule)
    {
        int index = this.Playoff?.Schedules.IndexOf(schedule) ?? -1;
        if (index < 0)
        {
            base.ApplyMatch(schedule);
            if (Store.Global.Query<MatchSchedule>(s => s.Competition == this && !s.IsPlaying).Count == 0)
            {
                var table = Table();
                if (Store.Global.Get<MultiplayData>(0)?.League?.RunPlayoff ?? true)
                {
                    StartPlayoff(schedule.Date.Day, table.Take(Math.Min(this.Teams.Count / 2, MaxPlayoffTeams)).ToList());
                }
                else
                {
                    EndLeague(table[0], table[1]);
                }
            }
            return;
        }

        var winner = schedule.Winner;
        var loser = winner == schedule.BlueTeam ? schedule.RedTeam : schedule.BlueTeam;
        this.Playoff.ResultRank[this.Playoff.Teams.Count - 1 - index] = loser;
        if (index + 1 < this.Playoff.Schedules.Count)
        {
            var next = this.Playoff.Schedules[index + 1];
            next.RedTeam = winner;
            NetworkHandler.Instance.BroadcastToClient(new SyncPlayoffSchedulePacket { ID = next.ID, RedTeam = winner.ID });
        }
        else
        {
            this.Playoff.ResultRank[0] = winner;
            EndLeague(winner, loser);
        }
        SyncPlayoff();
    }

    // The playoff's fixtures take the days after the last league day.
    void StartPlayoff(int lastDay, List<TeamInfo> seeds)
    {
        this.Playoff = new Playoff
        {
            Teams = seeds,
            ResultRank = seeds.Select(t => (TeamInfo)null).ToList(),
            Schedules = new List<MatchSchedule>(),
        };
        var today = Store.Global.Get<TodayData>(0);
        for (int i = 0; i < seeds.Count - 1; i++)
        {
            var s = NewSchedule(i + 1, lastDay + 1 + i, seeds[seeds.Count - 2 - i], i == 0 ? seeds[seeds.Count - 1] : null, 3, "match.playoff", "round", i + 1);
            this.Playoff.Schedules.Add(s);
            today.Days[s.Date.Day] = (today.Days[s.Date.Day] & ~7) | 2;
        }
        // The playoff teams choose their first team for it on its first day.
        if (seeds.Count > 1)
        {
            today.Days[lastDay + 1] |= 1 << 4;
        }
        else
        {
            EndLeague(seeds[0], Table()[1]);
        }
        Store.Global.Add(this.Playoff.Schedules);
        NetworkHandler.Instance.BroadcastToClient(new SyncNewSchedulePacket { Schedule = this.Playoff.Schedules.Select(s => (MatchScheduleData)s).ToList() });
        SyncPlayoff();
    }

    void SyncPlayoff()
    {
        NetworkHandler.Instance.BroadcastToClient(new SyncPlayoffPacket
        {
            ID = this.ID,
            Teams = this.Playoff.Teams.Select(t => t.ID).ToList(),
            ResultRank = this.Playoff.ResultRank.Select(t => t?.ID ?? -1).ToList(),
            Schedules = this.Playoff.Schedules.Select(s => s.ID).ToList(),
        });
    }

    // The league's teams learn it has ended (for their sponsors' conditions).
    void EndLeague(TeamInfo winner, TeamInfo second)
    {
        End(winner, second);
        foreach (var team in this.Teams)
        {
            Store.Global.Get<TodayData>(team.ID)?.LeagueEnd();
        }
    }
}

/// <summary>
/// A knockout tournament (the worlds), made from a TournamentInfo's four seeds: seeded so that
/// the first seeds meet the last, with byes for the top when the bracket is not full. Rounds
/// count up to the final, which is round 3; it is played on the last match day of the calendar
/// and the earlier rounds on the days after the draw.
/// </summary>
[Serializable]
public class Tournament : Competition
{
    // The bracket round by round; a null fixture in the first round is a bye.
    public List<List<MatchSchedule>> Bracket;

    public override List<MatchSchedule> CreateSchedule(IRandomInterface rand, int round)
    {
        var info = (TournamentInfo)this.Info;
        var seeded = new List<TeamInfo>();
        foreach (var seed in new[] { info.Seed1, info.Seed2, info.Seed3, info.Seed4 })
        {
            var pot = new List<TeamInfo>(seed);
            rand.Shuffle(pot);
            seeded.AddRange(pot);
        }
        // Bracket order of the seeds: 1 meets N, 2 meets N - 1, and the top seeds meet last.
        var order = new List<int> { 0 };
        while (order.Count < seeded.Count)
        {
            order = order.SelectMany(o => new[] { o, order.Count * 2 - 1 - o }).ToList();
        }
        int rounds = (int)Math.Log2(order.Count);

        var today = Store.Global.Get<TodayData>(0);
        int first = today.Time.Day + 1;
        int last = first;
        while (last + 1 < today.Days.Length && (today.Days[last + 1] & 7) == 2)
        {
            last++;
        }
        var days = Enumerable.Range(0, rounds).Select(r => r == rounds - 1 ? last : first + r).ToList();
        for (int d = first; d <= last; d++)
        {
            if (!days.Contains(d))
            {
                today.Days[d] &= ~7;
            }
        }

        this.Bracket = new List<List<MatchSchedule>>();
        var list = new List<MatchSchedule>();
        var entrants = order.Select(o => o < seeded.Count ? seeded[o] : null).ToList();
        for (int r = 0; r < rounds; r++)
        {
            var fixtures = new List<MatchSchedule>();
            for (int m = 0; m < entrants.Count / 2; m++)
            {
                var blue = entrants[m * 2];
                var red = entrants[m * 2 + 1];
                if (r == 0 && (blue == null || red == null))
                {
                    fixtures.Add(null);
                    entrants[m * 2] = blue ?? red;
                    continue;
                }
                var s = r == rounds - 1
                    ? NewSchedule(3, days[r], blue, red, 3, "match.final", "teams", 2)
                    : NewSchedule(r + 4 - rounds, days[r], blue, red, 3, "match.worlds", "teams", entrants.Count);
                fixtures.Add(s);
                list.Add(s);
            }
            this.Bracket.Add(fixtures);
            // A team with a bye waits in the next round; the others wait for their fixture.
            entrants = Enumerable.Range(0, entrants.Count / 2).Select(m => r == 0 && fixtures[m] == null ? entrants[m * 2] : null).ToList();
        }
        return list;
    }

    public override int GetRank(TeamInfo team)
    {
        int Stage(TeamInfo t) => t == this.Winner ? this.Bracket.Count : this.Bracket.FindLastIndex(r => r.Any(s => s != null && (s.BlueTeam == t || s.RedTeam == t)));
        int stage = Stage(team);
        return this.Teams.Count(t => Stage(t) > stage) + 1;
    }

    public override void ApplyMatch(MatchSchedule schedule)
    {
        base.ApplyMatch(schedule);
        int r = this.Bracket.FindIndex(l => l.Contains(schedule));
        int m = this.Bracket[r].IndexOf(schedule);
        var winner = schedule.Winner;
        if (r == this.Bracket.Count - 1)
        {
            End(winner, winner == schedule.BlueTeam ? schedule.RedTeam : schedule.BlueTeam);
            if (winner.ID == 0)
            {
                EventHandler.Publish(new WorldsWinEvent());
            }
            return;
        }
        var next = this.Bracket[r + 1][m / 2];
        if (m % 2 == 0)
        {
            next.BlueTeam = winner;
        }
        else
        {
            next.RedTeam = winner;
        }
    }
}
