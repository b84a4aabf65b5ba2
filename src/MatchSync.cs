/*
 * Serializable packet types carry competition state as store IDs, and the static CompetitionSync
 * handlers turn them back into live objects in Store.Global. LeagueData and MatchScheduleData
 * convert implicitly into League and MatchSchedule and resolve their team, league-info and
 * competition IDs at the moment of conversion, so those objects must already be in the store. The
 * handlers create competitions and schedules, then fill in player results, scores, winners,
 * playoffs and league info on objects looked up by ID. They use each looked-up object directly, so
 * every referenced ID must already exist. SyncPlayoffPacket in particular needs its schedules to
 * have been added first by SyncNewSchedulePacket.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SyncPlayerResultData
{
    public int ID;
    public int Deal;
    public int Heal;
    public int Tank;
    public int Kill;
    public int Assist;
    public int Death;
    public int Set;
}

[System.Serializable]
public class SyncPlayerResultPacket : TFMPacket
{
    public int ID;
    public List<SyncPlayerResultData> Data;
}

[System.Serializable]
public class SyncGameStatPacket: TFMPacket
{
    public GameStat Stat;
}

[System.Serializable]
public class LeagueData
{
    public int InfoID;
    public List<int> TeamID;
    public int Season;

    /// <summary>
    /// Builds a League whose Info is the LeagueInfo at InfoID and whose Teams are resolved from
    /// TeamID in list order. Init is called last, once Info, Teams and Season are all set.
    /// </summary>
    public static implicit operator League(LeagueData d)
    {
        var l = new League
        {
            Info = Store.Global.Get<LeagueInfo>(d.InfoID),
        };
        l.Teams = d.TeamID.Select(id => Store.Global.Get<TeamInfo>(id)).ToList();
        l.Season = d.Season;
        l.Init();
        return l;
    }
}

[System.Serializable]
public class SyncNewCompetitionPacket: TFMPacket
{
    public LeagueData Competition;
    public CompetitionChampionStat Stat;
}

[System.Serializable]
public class SyncLeagueInfoPacket: TFMPacket
{
    public int Level;
    public int GoldBase;
    public int MaterialBase;
    public RangeInfo Sponser;
}

[System.Serializable]
public class MatchScheduleData
{
    public int Round;
    public SeasonTime Date;
    public string MatchInfoKey;
    public Dictionary<string, string> MatchInfoParams;
    public int BlueTeam;
    public int RedTeam;
    public int PlayerCount;
    public int NeedWin;
    public int Competition;

    /// <summary>
    /// Each conversion creates a new MatchSchedule. Date is rebuilt from its Season and Day,
    /// MatchInfoParams is assigned directly, and BlueTeam, RedTeam and Competition are looked up by
    /// ID in Store.Global.
    /// </summary>
    public static implicit operator MatchSchedule(MatchScheduleData d)
    {
        return new MatchSchedule
        {
            Round = d.Round,
            Date = new SeasonTime(d.Date.Season, d.Date.Day),
            MatchInfoKey = d.MatchInfoKey,
            MatchInfoParams = d.MatchInfoParams,
            BlueTeam = Store.Global.Get<TeamInfo>(d.BlueTeam),
            RedTeam = Store.Global.Get<TeamInfo>(d.RedTeam),
            PlayerCount = d.PlayerCount,
            NeedWin = d.NeedWin,
            Competition = Store.Global.Get<Competition>(d.Competition),
        };
    }
}

[System.Serializable]
public class SyncNewSchedulePacket: TFMPacket
{
    public List<MatchScheduleData> Schedule;
}

[System.Serializable]
public class SyncCompetitionChampionStatPacket : TFMPacket
{
    public int ID;
    public CompetitionChampionStat Stat;
}


[System.Serializable]
public class SyncMatchScheduleResultPacket: TFMPacket
{    
    public int ID;
    public int BlueScore;
    public int RedScore;
    public int BlueKill;
    public int RedKill;
}

[System.Serializable]
public class SyncPlayoffSchedulePacket: TFMPacket
{    
    public int ID;
    public int RedTeam;
}

[System.Serializable]
public class SyncMatchResultPacket : TFMPacket
{
    public int ID;
    public List<MatchResult> Result;
}

[System.Serializable]
public class SyncCompetitionResultPacket : TFMPacket
{
    public int ID;
    public int Winner;
    public int Second;
}

[System.Serializable]
public class SyncPlayoffPacket : TFMPacket
{
    public int ID;
    /// <summary>
    /// Teams and ResultRank hold team IDs and Schedules holds schedule IDs; OnSyncPlayoff resolves
    /// each list in order.
    /// </summary>
    public List<int> Teams;
    public List<int> ResultRank;
    public List<int> Schedules;
}

[System.Serializable]
public class SyncKeepDataPacket : TFMPacket
{
    public int ID;
    public KeepData Data;
}

public class CompetitionSync
{
    [SubscribePacket]
    public static void OnSyncPlayerResultPacket(SyncPlayerResultPacket packet)
    {
        // Each entry becomes a PlayerResult whose Athlete is looked up by the entry's ID. The
        // whole list is then handed to ResetPlayerResults in one call instead of being applied
        // entry by entry.
        var comp = Store.Global.Get<Competition>(packet.ID);
        var results = packet.Data
            .Select(d =>
                new PlayerResult
                    {
                        Athlete = Store.Global.Get<Athlete>(d.ID),
                        Deal = d.Deal,
                        Heal = d.Heal,
                        Tank = d.Tank,
                        Kill = d.Kill,
                        Assist = d.Assist,
                        Death = d.Death,
                        Set = d.Set,
                    })
            .ToList();
        comp.ResetPlayerResults(results);
    }

    [SubscribePacket]
    public static void OnSyncGameStatPacket(SyncGameStatPacket packet)
    {
        Store.Global.Add(packet.Stat);
    }

    [SubscribePacket]
    public static void OnSyncNewCompetition(SyncNewCompetitionPacket packet)
    {
        // The inner cast runs LeagueData's implicit conversion, which builds and initialises the
        // League, and the outer cast passes it to Add as a Competition. The Stat is added as a
        // separate store object. Add takes no ID here, unlike the Set calls that place objects
        // under the packet's ID.
        Store.Global.Add((Competition)(League)packet.Competition);
        Store.Global.Add(packet.Stat);
    }
    
    [SubscribePacket]
    public static void OnSyncNewSchedule(SyncNewSchedulePacket packet)
    {
        // Each MatchScheduleData goes through its implicit conversion, so the teams and
        // competition it names must already be in the store; the converted schedules are passed to
        // Add as one list.
        var l = packet.Schedule.Select(s => (MatchSchedule)s).ToList();
        Store.Global.Add(l);
    }

    [SubscribePacket]
    public static void OnSyncCompetitionChampionStat(SyncCompetitionChampionStatPacket packet)
    {
        Store.Global.Set(packet.ID, packet.Stat);
    }

    [SubscribePacket]
    public static void OnSyncMatchScheduleResult(SyncMatchScheduleResultPacket packet)
    {
        // Marks the schedule as playing with Progress 1 and copies the score and kill counts for
        // both sides; the other schedule fields stay as they were.
        var sch = Store.Global.Get<MatchSchedule>(packet.ID);
        sch.IsPlaying = true;
        sch.Progress = 1;
        sch.BlueScore = packet.BlueScore;
        sch.RedScore = packet.RedScore;
        sch.BlueKill = packet.BlueKill;
        sch.RedKill = packet.RedKill;
    }

    [SubscribePacket]
    public static void OnSyncMatchResult(SyncMatchResultPacket packet)
    {
        var comp = Store.Global.Get<Competition>(packet.ID);
        // The packet holds copies of the teams: each result goes back to this store's team of its ID.
        foreach (var result in packet.Result)
            result.Team = Store.Global.Get<TeamInfo>(result.Team.ID);
        comp.MatchResults = packet.Result;
    }
    
    [SubscribePacket]
    public static void OnSyncCompetitionResult(SyncCompetitionResultPacket packet)
    {
        var comp = Store.Global.Get<Competition>(packet.ID);
        comp.IsEnd = true;
        // Winner and Second are resolved from team IDs in this store.
        comp.Winner = Store.Global.Get<TeamInfo>(packet.Winner);
        comp.Second = Store.Global.Get<TeamInfo>(packet.Second);
    }
    
    [SubscribePacket]
    public static void OnSyncPlayoffResult(SyncCompetitionResultPacket packet)
    {
        var comp = Store.Global.Get<Competition>(packet.ID);
        comp.IsEnd = true;
        comp.Winner = Store.Global.Get<TeamInfo>(packet.Winner);
        comp.Second = Store.Global.Get<TeamInfo>(packet.Second);
    }

    [SubscribePacket]
    public static void OnSyncPlayoff(SyncPlayoffPacket packet)
    {
        // The competition under this ID must be a League, since Playoff is set through that type.
        var comp = Store.Global.Get<Competition>(packet.ID) as League;
        comp.Playoff = new Playoff
        {
            Teams = packet.Teams.Select(t => Store.Global.Get<TeamInfo>(t)).ToList(),
            ResultRank = packet.ResultRank.Select(t => Store.Global.Get<TeamInfo>(t)).ToList(),
            Schedules = packet.Schedules.Select(s => Store.Global.Get<MatchSchedule>(s)).ToList(),
        };
        // Each playoff schedule writes 2 into the Days of TodayData 0 at its date's day, so a
        // schedule on day 14 sets Days[14] to 2.
        foreach (var sch in comp.Playoff.Schedules)
            Store.Global.Get<TodayData>(0).Days[sch.Date.Day] = 2;
    }
    
    [SubscribePacket]
    public static void OnSyncPlayoffSchedule(SyncPlayoffSchedulePacket packet)
    {
        // Only RedTeam is filled in; the blue side and the rest of the schedule keep their earlier
        // values.
        Store.Global.Get<MatchSchedule>(packet.ID).RedTeam = Store.Global.Get<TeamInfo>(packet.RedTeam);
    }

    [SubscribePacket]
    public static void OnSyncKeepData(SyncKeepDataPacket packet)
    {
        // Set stores the KeepData under the packet's own ID.
        Store.Global.Set(packet.ID, packet.Data);
    }

    [SubscribePacket]
    public static void OnSyncLeagueInfo(SyncLeagueInfoPacket packet)
    {
        // Changes the LeagueInfo under key 0 field by field, and leaves any fields the packet
        // lacks as they were.
        var info = Store.Global.Get<LeagueInfo>(0);
        info.GoldBase = packet.GoldBase;
        info.MaterialBase = packet.MaterialBase;
        info.Level = packet.Level;
        info.Sponser = packet.Sponser;
    }
}
