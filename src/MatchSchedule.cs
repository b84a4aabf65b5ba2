using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One fixture: two teams meet on Date and play sets until one has NeedWin. Once played,
/// IsPlaying is set and the scores hold the sets (BlueScore, RedScore) and kills won.
/// </summary>
[Serializable]
public class MatchSchedule : Savable
{
    public int Round;
    public SeasonTime Date;
    public TeamInfo BlueTeam;
    public TeamInfo RedTeam;
    public int NeedWin;
    public int PlayerCount;
    public Competition Competition;
    public EventMatchData EventMatch;
    public string MatchInfoKey;
    public Dictionary<string, string> MatchInfoParams;

    public bool IsPlaying;
    // How far the fixture has been played, 0 to 1.
    public float Progress;
    public int BlueScore;
    public int RedScore;
    public int BlueKill;
    public int RedKill;

    // The round's text, MatchInfoKey in the current language with MatchInfoParams filled in.
    public string MatchInfo
    {
        get { return I18n.Info.Table.Get(this.MatchInfoKey, this.MatchInfoParams); }
    }

    public TeamInfo Winner => this.BlueScore > this.RedScore ? this.BlueTeam : this.RedTeam;

    /// <summary>
    /// Records the finished fixture; team 1 is the blue team the match started with.
    /// </summary>
    public void ApplyMatchResult(int team1Set, int team2Set, int team1Kill, int team2Kill)
    {
        this.IsPlaying = true;
        this.Progress = 1;
        this.BlueScore = team1Set;
        this.RedScore = team2Set;
        this.BlueKill = team1Kill;
        this.RedKill = team2Kill;
        NetworkHandler.Instance.BroadcastToClient(new SyncMatchScheduleResultPacket { ID = this.ID, BlueScore = team1Set, RedScore = team2Set, BlueKill = team1Kill, RedKill = team2Kill });
        if (this.Competition != null)
        {
            // A fixture decided without its sets' numbers (played at random) gives each side's
            // first team its sets and an even share of the side's kills and deaths.
            if (this.countedGame == null)
            {
                foreach (var (team, kill, death) in new[] { (this.BlueTeam, team1Kill, team2Kill), (this.RedTeam, team2Kill, team1Kill) })
                {
                    var first = team.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).Take(this.PlayerCount).ToList();
                    foreach (var athlete in first)
                    {
                        AddResult(athlete, new AthleteGameStat { Kill = kill / first.Count, Death = death / first.Count }, team1Set + team2Set);
                    }
                }
            }
            // A season's record (for the sponsors) counts competition fixtures only.
            Store.Global.Get<TodayData>(this.BlueTeam.ID)?.ApplyMatch(team1Set, team2Set);
            Store.Global.Get<TodayData>(this.RedTeam.ID)?.ApplyMatch(team2Set, team1Set);
            this.Competition.ApplyMatch(this);
        }
        EventHandler.Publish(new MatchWinEvent { MyTeam = this.Winner.ID, MySet = Math.Max(team1Set, team2Set) });
        // The sets' achievements look at the player's own matches (team 0 in a single-player career).
        if (this.BlueTeam.ID == 0 || this.RedTeam.ID == 0)
        {
            var sets = Store.Global.Query<GameStat>(g => g.Schedule == this).OrderBy(g => g.Set);
            EventHandler.Publish(new MatchGameSetEvent { GameStatIDs = sets.Select(g => g.ID).ToList() });
        }
    }

    [NonSerialized]
    Game countedGame;
    [NonSerialized]
    List<TeamInfo> countedTeams;

    // Adds one set's numbers of an athlete to the competition's and the athlete's records. The
    // first athlete of a side seen in a set also records the side's set (for its sponsors, the
    // achievements and the ending's statistics).
    public void ApplyPlayerResult(Game game, AthleteGameStat stat, Athlete athlete)
    {
        AddResult(athlete, stat, 1);

        var side = athlete.Team == game.BlueTeam ? TeamType.Blue : TeamType.Red;
        var winner = game.IsEnd ? game.Winner : game.BlueScore > game.RedScore ? TeamType.Blue : TeamType.Red;
        EventHandler.Publish(new ChampUseEvent { Team = athlete.Team.ID, Name = stat.Champion, IsWin = winner == side, Kill = stat.Kill, Assist = stat.Assist, Death = stat.Death });
        var info = game.Config.GetChampionByName(stat.Champion);
        if (athlete.Team.ID == 0 && info != null)
        {
            EventHandler.Publish(new CategoryUseEvent { Category = info.Category });
        }

        if (this.countedGame != game)
        {
            this.countedGame = game;
            this.countedTeams = new List<TeamInfo>();
        }
        if (this.countedTeams.Contains(athlete.Team))
        {
            return;
        }
        this.countedTeams.Add(athlete.Team);
        var enemy = side == TeamType.Blue ? TeamType.Red : TeamType.Blue;
        var mine = game.FindChampions(c => c.Team == side && c.Link == LinkType.None);
        if (this.Competition != null)
        {
            Store.Global.Get<TodayData>(athlete.Team.ID)?.ApplyGame(game.GetScore(side), game.GetScore(enemy), mine.Select(c => c.Info.Name).ToList());
        }
        EventHandler.Publish(new GameResultEvent { MyTeam = athlete.Team.ID, MyKill = game.GetScore(side), EnemyKill = game.GetScore(enemy), MyAverStat = AverStat(game, side), EnemyAverStat = AverStat(game, enemy) });
        if (winner == side)
        {
            // Sudden death comes after the game's length and ten seconds of overtime.
            var setting = game.Config.Setting;
            EventHandler.Publish(new GameWinEvent { MyTeam = athlete.Team.ID, IsSuddenDeath = game.Frame > setting.GameLength + setting.FramePerSecond * 10 });
        }
    }

    void AddResult(Athlete athlete, AthleteGameStat stat, int sets)
    {
        var record = this.Competition?.PlayerResults.Find(p => p.Athlete == athlete);
        if (this.Competition != null && record == null)
        {
            record = new PlayerResult { Athlete = athlete };
            this.Competition.PlayerResults.Add(record);
        }
        foreach (var r in new[] { record, athlete.Result })
        {
            if (r == null)
            {
                continue;
            }
            r.Deal += stat.Dealing;
            r.Heal += stat.Healing;
            r.Tank += stat.Damaged;
            r.Kill += stat.Kill;
            r.Assist += stat.Assist;
            r.Death += stat.Death;
            r.Set += sets;
        }
        if (this.Competition != null)
        {
            NetworkHandler.Instance.BroadcastToClient(new SyncPlayerResultPacket { ID = this.Competition.ID, Data = this.Competition.PlayerResults.Select(p => Data(p.Athlete.ID, p)).ToList() });
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncAthletePlayerResultPacket { Data = Data(athlete.ID, athlete.Result) });
    }

    // The side's athletes' mean of attack, defence and experience with the champion played.
    static int AverStat(Game game, TeamType side)
    {
        var champions = game.FindChampions(c => c.Team == side && c.Link == LinkType.None && c.Athlete != null);
        return champions.Count == 0 ? 0 : (int)champions.Average(c => c.Athlete.GetStatSum(c.InfoIndex));
    }

    static SyncPlayerResultData Data(int id, PlayerResult r)
    {
        return new SyncPlayerResultData { ID = id, Deal = r.Deal, Heal = r.Heal, Tank = r.Tank, Kill = r.Kill, Assist = r.Assist, Death = r.Death, Set = r.Set };
    }

    // Teams and the competition go by ID; an undecided team is -1.
    public static explicit operator MatchScheduleData(MatchSchedule s)
    {
        return new MatchScheduleData
        {
            Round = s.Round,
            Date = s.Date,
            MatchInfoKey = s.MatchInfoKey,
            MatchInfoParams = s.MatchInfoParams,
            BlueTeam = s.BlueTeam?.ID ?? -1,
            RedTeam = s.RedTeam?.ID ?? -1,
            PlayerCount = s.PlayerCount,
            NeedWin = s.NeedWin,
            Competition = s.Competition?.ID ?? -1,
        };
    }
}

/// <summary>
/// The fixture of a practice match, played when the day has no fixture of the player's team.
/// </summary>
[Serializable]
public class PracticeMatchSchedule : MatchSchedule
{
}
