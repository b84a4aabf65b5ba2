using System;
using System.Collections.Generic;
using TFM;

/// <summary>
/// A news item of a team's day. The plain kind is a title and a text, each a language key with
/// parameters; the derived kinds carry their own data. A news item that NeedConfirm holds the day
/// until the player (or a bot) answers it.
/// </summary>
[Serializable]
public class News
{
    public SeasonTime Time;
    public string Key;
    public Dictionary<string, string> TitleParam;
    public string ContentsKey;
    public Dictionary<string, string> ContentsParam;
    public bool IsComplete;

    // The date is copied: the calendar's SeasonTime object moves on.
    protected News(SeasonTime time)
    {
        this.Time = new SeasonTime(time.Season, time.Day);
    }

    public News(SeasonTime time, string key, Dictionary<string, string> titleParam, string contentsKey, Dictionary<string, string> contentsParam) : this(time)
    {
        this.Key = key;
        this.TitleParam = titleParam;
        this.ContentsKey = contentsKey;
        this.ContentsParam = contentsParam;
    }

    public virtual bool NeedConfirm => false;

    // The title and text keys of a kind of news (news.<kind>.title and .contents), both with the
    // same parameters.
    protected void SetKeys(string kind, Dictionary<string, string> param = null)
    {
        this.Key = "news." + kind + ".title";
        this.ContentsKey = "news." + kind + ".contents";
        this.TitleParam = param ?? new Dictionary<string, string>();
        this.ContentsParam = this.TitleParam;
    }
}

// The end-of-season contract offer: the athletes kept (Ok) and released (Cancel).
[Serializable]
public class ContractNews : News
{
    public HashSet<int> Ok;
    public HashSet<int> Cancel;

    public ContractNews(SeasonTime time) : base(time)
    {
        SetKeys("contract");
    }

    public override bool NeedConfirm => !this.IsComplete;
}

// A call to choose the first team for the coming phase (Type: pre, after, playoff, championship).
[Serializable]
public class RosterNews : News
{
    public string Competition;
    public int Season;
    public int PlayerCount;
    public int MaxCount;
    public string Type;
    public List<Athlete> Athletes;

    public RosterNews(SeasonTime time, string competition, int season, int playerCount, int maxCount, string type, List<Athlete> athletes) : base(time)
    {
        SetKeys("roster_" + type, new Dictionary<string, string> { { "competition", competition }, { "count", playerCount.ToString() }, { "max", maxCount.ToString() } });
        this.Competition = competition;
        this.Season = season;
        this.PlayerCount = playerCount;
        this.MaxCount = maxCount;
        this.Type = type;
        this.Athletes = new List<Athlete>(athletes);
    }

    public override bool NeedConfirm => !this.IsComplete;
}

// Sponsor offers to choose from.
[Serializable]
public class SponserNews : News
{
    public List<Sponser> Sponsers;

    public SponserNews(SeasonTime time, List<Sponser> sponsers) : base(time)
    {
        SetKeys("sponser");
        this.Sponsers = sponsers;
    }

    public override bool NeedConfirm => !this.IsComplete;
}

// A story about the team's last five matches (Type good or bad), with a picture of its house.
[Serializable]
public class LeagueNews : News
{
    public string Type;
    public byte[] Picture;

    public LeagueNews(SeasonTime time, string type, Dictionary<string, string> titleParam, Dictionary<string, string> contentsParam, byte[] picture) : base(time)
    {
        this.Type = type;
        this.Key = "news.league_" + type + ".title";
        this.ContentsKey = "news.league_" + type + ".contents";
        this.TitleParam = titleParam;
        this.ContentsParam = contentsParam;
        this.Picture = picture;
    }
}

// New champions (their names) and balance changes of a patch.
[Serializable]
public class PatchNews : News
{
    public List<string> NewChampions;
    public List<PatchData> Patches;

    public PatchNews(SeasonTime time, List<string> newChampions, List<PatchData> patches) : base(time)
    {
        SetKeys("patch", new Dictionary<string, string> { { "count", newChampions.Count.ToString() } });
        this.NewChampions = newChampions;
        this.Patches = patches;
    }
}

// A fan's gift to an athlete: an item (type -1 for none) and materials.
[Serializable]
public class GiftNews : News
{
    public string Athlete;
    public int ItemType;
    public int ItemID;
    public int[] Materials;

    public GiftNews(SeasonTime time, string athlete, int itemType, int itemID, int[] materials) : base(time)
    {
        SetKeys(itemType < 0 ? "gift_material" : "gift_item", new Dictionary<string, string> { { "athlete", athlete }, { "item", itemType < 0 ? "" : Store.Global.Config.Items[itemType][itemID].Key } });
        this.Athlete = athlete;
        this.ItemType = itemType;
        this.ItemID = itemID;
        this.Materials = materials;
    }
}

// A champion banned for the day.
[Serializable]
public class GlobalBanNews : News
{
    public string Champion;

    public GlobalBanNews(SeasonTime time, string champion) : base(time)
    {
        SetKeys("global_ban", new Dictionary<string, string> { { "champion", "champion." + champion.ToEnLower() } });
        this.Champion = champion;
    }
}

// A reporter's interview (Interview: win_streak, lose_streak), with the kinds of answer offered
// in order.
[Serializable]
public class InterviewNews : News
{
    public string Interview;
    public int Reporter;
    public List<int> Types;

    public InterviewNews(SeasonTime time, string interview, int reporter, List<int> types) : base(time)
    {
        SetKeys("interview_" + interview, new Dictionary<string, string> { { "question", $"news.interview.reporter[{reporter}]" } });
        this.Interview = interview;
        this.Reporter = reporter;
        this.Types = types;
    }

    public override bool NeedConfirm => !this.IsComplete;

    /// <summary>
    /// The answer of kind Types[choice]: athletes of that kind (1 or 2) cheer up and those of the
    /// other kind are put off; a plain answer (3) moves no one, a careless one (4) puts everyone off.
    /// </summary>
    public void Answer(TeamInfo team, int choice)
    {
        int kind = this.Types[choice];
        var e = new InterviewEvent();
        foreach (var athlete in team.Athletes)
        {
            int delta = kind == athlete.InterviewType ? 10 : kind == 4 || kind == 3 - athlete.InterviewType ? -10 : 0;
            if (delta != 0)
            {
                athlete.AddCondition(delta);
                if (delta > 0) e.PositiveCount++; else e.NegativeCount++;
            }
        }
        this.IsComplete = true;
        EventHandler.Publish(e);
    }
}

// The three weakest teams of the league, offered as the first practice opponents.
[Serializable]
public class PracticeNews : News
{
    public List<TeamInfo> Teams;

    public PracticeNews(SeasonTime time, List<TeamInfo> teams) : base(time)
    {
        SetKeys("practice");
        this.Teams = teams;
    }

    public override bool NeedConfirm => !this.IsComplete;

    // The opponent (Teams[index]) of the player's practice match of the news' day.
    public void Choose(int index)
    {
        var practice = Store.Global.QuerySingle<MatchSchedule>(m => m.Competition == null && m.RedTeam?.ID == 0 && m.Date.Season == this.Time.Season && m.Date.Day == this.Time.Day);
        practice.BlueTeam = this.Teams[index];
        this.IsComplete = true;
    }
}

// Recruiting is open until Limit.
[Serializable]
public class RecruitStartNews : News
{
    public SeasonTime Limit;

    public RecruitStartNews(SeasonTime time, SeasonTime limit) : base(time)
    {
        SetKeys("recruit_start", new Dictionary<string, string> { { "month", limit.Month.ToString() }, { "week", limit.Week.ToString() } });
        this.Limit = limit;
    }
}

// The champions most used in the league, before (pre) or after the mid-season break.
[Serializable]
public class MetaReportNews : News
{
    public string Type;

    public MetaReportNews(SeasonTime time, string type) : base(time)
    {
        SetKeys("meta_" + type);
        this.Type = type;
    }
}

// Athletes who learnt a new champion in training.
[Serializable]
public class NewChampionReportNews : News
{
    public List<Athlete> Athletes;

    public NewChampionReportNews(SeasonTime time, List<Athlete> athletes) : base(time)
    {
        SetKeys("new_champion", new Dictionary<string, string> { { "count", athletes.Count.ToString() } });
        this.Athletes = athletes;
    }
}

// The monthly training report of the team's athletes.
[Serializable]
public class TrainingReportNews : News
{
    public List<Athlete> Athletes;

    public TrainingReportNews(SeasonTime time, List<Athlete> athletes) : base(time)
    {
        SetKeys("training_report");
        this.Athletes = new List<Athlete>(athletes);
    }
}

// The team takes part in the worlds.
[Serializable]
public class WorldsReportNews : News
{
    public WorldsReportNews(SeasonTime time) : base(time)
    {
        SetKeys("worlds");
    }
}

// An offer of an event match.
[Serializable]
public class EventMatchRequestNews : News
{
    public EventMatchRequestNews(SeasonTime time) : base(time)
    {
        SetKeys("event_match_request");
    }
}

// The report of a played event match and the player's athletes in it.
[Serializable]
public class EventMatchReportNews : News
{
    public int scheduleID;
    public List<Athlete> Athletes;

    public EventMatchReportNews(SeasonTime time, MatchSchedule schedule, List<Athlete> athletes) : base(time)
    {
        SetKeys("event_match_report");
        this.scheduleID = schedule.ID;
        this.Athletes = athletes;
    }
}
