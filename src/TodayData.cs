/*
 * Holds one player's running state for a season-based team-management game: gold, owned items and
 * materials, recruit and item-making slots, news, sponsors, and a 49-entry Days calendar of bit
 * flags. The static StartGame, ToNext and ProcessDay methods move time forward. The record with ID
 * 0 owns the shared clock and calendar and runs CommonProcessDay once, then every record runs
 * PersonalProcessDay. Mutating methods share one pattern: a client changes its local copy and
 * sends a request packet to the server, while the server or offline game does the real work and
 * broadcasts sync packets. At season end ToNextSeason processes athletes and teams, clears
 * schedules and stats, moves teams between leagues and builds the next calendar.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

[System.Serializable]
public class TodayData : Savable
{
    // 시대 최초 시즌
    public const int FirstSeason = 2021;

    /// <summary>
    /// Picks a rule index from the player count and the champion pool: 2 players give 0, 3 give 1,
    /// and any other count gives 2 while the current patch has fewer than 30 champions, otherwise
    /// 3. For example, 4 players with 28 champions give 2. PatchGame posts a news item when the
    /// pool crosses this same 30 mark.
    /// </summary>
    public int BanpickRule
    {
        get
        {
            if(PlayerCount == 2)
            {
                return 0;
            }
            if(PlayerCount == 3)
            {
                return 1;
            }
            if(Store.Global.Config.Game.GetChampionsByPatch(Patch).Count < 30)
            {
                return 2;
            }
            return 3;
        }
    }


    /// <summary>
    /// Changed through AddGold, which also broadcasts the new total. The spending paths compare
    /// against Gold before they pass a negative amount.
    /// </summary>
    public int Gold;
    public string CoachName;
    public int CoachHair = 0;
    /// <summary>
    /// Index passed to GetChampionsByPatch. It starts at 1 and is only raised by PatchGame.
    /// </summary>
    public int Patch;
    /// <summary>
    /// Starts at 2 and is raised by one per season on day max(44, EventLast), up to 4, when league
    /// expansion is allowed.
    /// </summary>
    public int PlayerCount = 2;
    public bool IsPlayTutorial;
    /// <summary>
    /// Written by SetSeasonResult on the settlement day and read by GiveReward on the following
    /// day.
    /// </summary>
    public SeasonResult LastResult;
    /// <summary>
    /// At season rollover, PreSeasonStat takes over the finished NowSeasonStat and a fresh stat
    /// replaces it.
    /// </summary>
    public TFM.ConditionStat PreSeasonStat;
    public TFM.ConditionStat NowSeasonStat;
    public bool SeeEnding;

    // Savable
    public List<News> News = new List<News>();
    /// <summary>
    /// News is the unread queue, trimmed from the front by RemoveNews, while NewsAll keeps every
    /// item. At season end ClearPersonalData keeps only the PatchNews entries in NewsAll.
    /// </summary>
    public List<News> NewsAll = new List<News>();
    public FacilityInfo Facility = new FacilityInfo();

    // UI
    public int RemainActivity;
    /// <summary>
    /// StreamingCount and RemainSimulation are refilled every day by HandleDailyAction.
    /// </summary>
    public int StreamingCount;
    public int RemainSimulation;

    /// <summary>
    /// Set by StartSeason to the first day after the first league half ends (finalMatch + 1).
    /// </summary>
    public int WarnSalaryDay;
    /// <summary>
    /// Set by StartSeason to the first match day of the second league half (preSeasonLimit).
    /// </summary>
    public int AfterStart;
    /// <summary>
    /// StatLevel and ExpLevel are recomputed each day from the four strongest athletes by
    /// HandleStatSum.
    /// </summary>
    public int StatLevel;
    public int ExpLevel;
    /// <summary>
    /// Reset to 0 by StartSeason and set to 48 by HandleEventMatch. A value of 48 moves the
    /// player-count expansion day from 44 to 48.
    /// </summary>
    public int EventLast;
    /// <summary>
    /// Hour and Minute are set daily by SetHourMinute and advanced by AddMinute.
    /// </summary>
    public int Hour;
    public int Minute;
    /// <summary>
    /// These flags make each streak interview fire at most once while the streak stays at its
    /// trigger value (see HandleInterview).
    /// </summary>
    private bool DoneWinInterview;
    private bool DoneLoseInterview;
    /// <summary>
    /// Holds one list of owned item IDs for each of the four item types. Each list starts with ID
    /// 0, so the zero-filled Equip array begins by pointing at owned items.
    /// </summary>
    public List<int>[] Items = { new List<int>() { 0 }, new List<int>() { 0 }, new List<int>() { 0 }, new List<int>() { 0 } };
    /// <summary>
    /// Equip and Materials are indexed by item type, and Materials by the same index as
    /// ItemMaking.Used.
    /// </summary>
    public int[] Equip = new int[4];
    public int[] Materials = new int[4];
    /// <summary>
    /// Pool of unused name indices, shuffled once in the constructor. PublishName takes from the
    /// end and UnpublishName puts a returned index at the front, so a returned name is handed out
    /// again last.
    /// </summary>
    private readonly List<int> RemainNames = new();
    public List<TFM.Sponser> Sponsers = new List<TFM.Sponser>();
    public List<TeamInfo> Worlds = new();
    public List<RecruitInfo> Recruits = new();
    public List<ItemMaking> Makings = new();
    /// <summary>
    /// Has 49 entries so that days 1 through 48 index directly. Day 48 is the last day of a season.
    /// </summary>
    public int[] Days = new int[49];
    /// <summary>
    /// Newly obtained items as (type, id) pairs, removed one at a time by RemoveItemGet.
    /// </summary>
    public List<(int, int)> ItemGet = new();
    /// <summary>
    /// Name of today's globally banned champion. It is cleared at the start of every
    /// CommonProcessDay and may be set again by HandleEvent.
    /// </summary>
    public string GlobalBan = null;
    /// <summary>
    /// Not serialized, so Init must run after loading before any method that reads Config.
    /// </summary>
    [System.NonSerialized]
    private Config Config;
    /// <summary>
    /// Counts qualifying match days in HandleLeagueNews. The news fires only when it reaches 5,
    /// after which it resets to 0.
    /// </summary>
    private int LastNewsTime = 0;
    /// <summary>
    /// Image data attached to LeagueNews. While it is null, HandleLeagueNews posts nothing.
    /// </summary>
    public byte[] HousePicture = null;

    /// <summary>
    /// Starts on day 1 of the given season at patch 1. It fills the name pool with 0..NameCount-1
    /// and shuffles it with the supplied random source, then creates four recruit slots and three
    /// making slots.
    /// </summary>
    public TodayData(int gold, IRandomInterface rand, int season = FirstSeason)
    {
        this.Time = new SeasonTime(season, 1);
        this.Gold = gold;
        this.Patch = 1;

        for (int i = 0, _i = I18n.Info.NameCount; i < _i; i++)
        {
            this.RemainNames.Add(i);
        }
        rand.Shuffle(RemainNames);

        // Always creates four slots, while the recruit methods reject indices at or above
        // Facility.RecruitLimit.
        for (int i = 0; i < 4; i++)
        {
            this.Recruits.Add(new RecruitInfo());
        }

        for (int i = 0; i < 3; i++)
        {
            this.Makings.Add(new ItemMaking());
        }

        this.NowSeasonStat = new TFM.ConditionStat();
    }

    /// <summary>
    /// TodayType and YesterdayType read the calendar at the shared day. On day 1, YesterdayType
    /// reads Days[0], which StartSeason never writes.
    /// </summary>
    public int TodayType => this.Days[this.Time.Day];
    public int YesterdayType => this.Days[this.Time.Day - 1];
    /// <summary>
    /// SeasonTime is a reference type here, because ToNext changes Time.Day in place. StartGame
    /// makes every record share the ID 0 object, so advancing that object advances them all.
    /// </summary>
    public SeasonTime Time { get; private set; }
    /// <summary>
    /// Looks its own record up again in the store by ID. It then collects the option data of the
    /// equipped item in each of the four types, using that record's Config.
    /// </summary>
    public List<ItemOptionConfig> Buffs
    {
        get
        {
            var today = Store.Global.Get<TodayData>(this.ID);
            var buffs = new List<ItemOptionConfig>();

            for (int i = 0; i < 4; i++)
            {
                buffs.AddRange(Store.Global.Get<TodayData>(this.ID).Config.Items[i][today.Equip[i]].Options.Select(s => s.Data));
            }
            return buffs;
        }
    }

    /// <summary>
    /// LeagueEnd, ApplyMatch and ApplyGame update NowSeasonStat and broadcast the sponsor sync
    /// packet with the stat attached, so clients see progress towards sponsor conditions.
    /// </summary>
    public void LeagueEnd()
    {
        this.NowSeasonStat.LeagueEnd = true;
        NetworkHandler.Instance.BroadcastToClient(new SyncSponserPacket()
        {
            ID = this.ID,
            Sponsers = this.Sponsers,
            NowSeasonStat = this.NowSeasonStat,
        });
    }

    public void ApplyMatch(int winSet, int loseSet)
    {
        this.NowSeasonStat.ApplyMatch(winSet, loseSet);
        NetworkHandler.Instance.BroadcastToClient(new SyncSponserPacket()
        {
            ID = this.ID,
            Sponsers = this.Sponsers,
            NowSeasonStat = this.NowSeasonStat,
        });
    }
    public void ApplyGame(int kill, int death, List<string> pick)
    {
        this.NowSeasonStat.ApplyGame(kill, death, pick);
        NetworkHandler.Instance.BroadcastToClient(new SyncSponserPacket()
        {
            ID = this.ID,
            Sponsers = this.Sponsers,
            NowSeasonStat = this.NowSeasonStat,
        });
    }

    /// <summary>
    /// Only changes a slot still in the Wait state. The stored amount is clamped to 0–20, and on a
    /// client the request also goes to the server.
    /// </summary>
    public void SetMakingUsed(int slot, int type, int used)
    {
        if (this.Makings[slot].State != MakingState.Wait)
        {
            return;
        }
        this.Makings[slot].Used[type] = Mathf.Clamp(used, 0, 20);
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new SetMakingUsedPacket()
            {
                Slot = slot,
                Type = type,
                Used = used,
            });
        }
    }

    /// <summary>
    /// Zeroes every material amount planned for the slot, whatever its state.
    /// </summary>
    public void ResetMaterial(int slot)
    {
        var making = this.Makings[slot];
        for (int i = 0; i < making.Used.Length; i++) making.Used[i] = 0;
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new ResetMaterialPacket()
            {
                Slot = slot,
            });
        }
    }

    /// <summary>
    /// Starts crafting from the amounts planned in the slot. Nothing happens when the total work is
    /// zero or the gold cannot cover the price.
    /// </summary>
    public void StartMaking(int slot)
    {
        var stock = this.Materials;
        var making = this.Makings[slot];

        int price = 0;
        // The total number of material units used becomes both the total and remaining work that
        // HandleMaking counts down.
        int work = making.Used[0] + making.Used[1] + making.Used[2] + making.Used[3];
        if (work == 0)
        {
            return;
        }

        // Only units beyond the stock are bought, each at 10 - EquipCost gold. For example, with
        // EquipCost 2, used {5,0,3,0} and stock {2,0,3,0}, only 3 units are bought, for 8 × 3 = 24
        // gold.
        for (int i = 0; i < making.Used.Length; i++)
        {
            price += (10 - this.Facility.EquipCost) * Mathf.Max(0, making.Used[i] - stock[i]);
        }

        if (this.Gold < price)
        {
            return;
        }

        AddGold(-price);

        making.State = MakingState.Making;
        making.TotalWork = work;
        making.RemainWork = work;

        // The server rolls the resulting item now and stores its (type, id) in Result, which
        // CreateItem later reads in a networked game.
        if (NetworkHandler.Instance.State == NetworkConnectState.Server)
        {
            var item = making.Make(Config);
            making.Result = ((int)item.Type, item.ID);
        }

        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new StartMakingPacket()
            {
                Slot = slot,
            });
        }
        // Stock is consumed after the price is worked out and floored at zero. In the example
        // above, the first material drops from 2 to 0.
        for (int i = 0; i < 4; i++)
        {
            Materials[i] = Mathf.Max(0, Materials[i] - making.Used[i]);
            NetworkHandler.Instance.BroadcastToClient(new SyncMaterialPacket()
            {
                ID = this.ID,
                Index = i,
                Count = Materials[i],
            });
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncMakingPacket()
        {
            ID = this.ID,
            Makings = Makings,
        });
    }

    /// <summary>
    /// Collects a finished item and returns the slot to Wait. Returns (already, item), where
    /// already means the item was owned before.
    /// </summary>
    public (bool, ItemConfig) CreateItem(int slot)
    {
        var making = this.Makings[slot];
        if (making.State != MakingState.Done)
        {
            return (false, null);
        }

        // When IsInGame is true, the item rolled in StartMaking is looked up from Result.
        // Otherwise the item is rolled at this point.
        var item = NetworkHandler.Instance.State.IsInGame() ? Config.Items[making.Result.Item1][making.Result.Item2] : making.Make(Config);
        bool already = Items[(int)item.Type].Contains(item.ID);
        making.State = MakingState.Wait;

        // A client returns here without changing its item lists and relies on the server's sync
        // packets.
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new CreateItemPacket
            {
                Slot = slot,
            });
            return (already, item);
        }

        // An item that is already owned is not added again. Its Price is paid out as gold instead.
        if (already)
        {
            AddGold(item.Price);
            return (already, item);
        }

        EventHandler.Publish(new GetItemEvent
        {
            Type = (int)item.Type,
            ID = item.ID,
            Level = item.Level,
        });
        Items[(int)item.Type].Add(item.ID);
        ItemGet.Add(((int)item.Type, item.ID));
        NetworkHandler.Instance.BroadcastToClient(new SyncMakingPacket()
        {
            ID = this.ID,
            Makings = Makings,
        });
        NetworkHandler.Instance.BroadcastToClient(new SyncItemPacket()
        {
            ID = this.ID,
            Items = Items,
            ItemGet = ItemGet,
        });
        return (already, item);
    }

    /// <summary>
    /// Does nothing if the item is already owned. Otherwise it optionally posts equip news,
    /// publishes GetItemEvent, records the item in Items and ItemGet, and broadcasts both lists.
    /// </summary>
    public void AddItem(int type, int id, bool addNews = true)
    {
        if (this.Items[type].Contains(id))
        {
            return;
        }

        var key = this.Config.Items[type][id].Key;
        if (addNews) AddNews(new News(this.Time, key: "news.equip.title", titleParam: new Dictionary<string, string>() { { "name", key } }, contentsKey: "news.equip.contents", contentsParam: new Dictionary<string, string>() { { "name", key } }));
        EventHandler.Publish(new GetItemEvent
        {
            Type = type,
            ID = id,
            Level = Config.Items[type][id].Level,
        });
        this.Items[type].Add(id);
        // ItemGet can be null when this runs, so it is recreated before the pair is added.
        if (ItemGet == null) ItemGet = new List<(int, int)>();
        ItemGet.Add((type, id));
        NetworkHandler.Instance.BroadcastToClient(new SyncItemPacket()
        {
            ID = this.ID,
            Items = Items,
            ItemGet = ItemGet,
        });
    }

    /// <summary>
    /// Drops one (type, id) pair from the new-item list and forwards the removal from a client to
    /// the server.
    /// </summary>
    public void RemoveItemGet(int type, int id)
    {
        if (!this.ItemGet.Contains((type, id)))
        {
            return;
        }
        this.ItemGet.Remove((type, id));
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new RemoveItemGetPacket()
            {
                ID = id,
                Type = type,
            });
        }
    }

    /// <summary>
    /// Equips only items listed in Items for that type.
    /// </summary>
    public void ChangeEquip(int type, int id)
    {
        if (!this.Items[type].Contains(id))
        {
            return;
        }

        this.Equip[type] = id;
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new ChangeEquipPacket()
            {
                ID = id,
                Type = type,
            });
        }
    }

    /// <summary>
    /// Starts a recruit search in a slot, checking the index, the gold against the tab's upgraded
    /// cost, and the tab's bit in the RecruitUsable mask. For example, Tab 2 needs bit value 4 set.
    /// </summary>
    public void TryRecruit(int idx)
    {
        if (idx < 0 || idx >= this.Facility.RecruitLimit)
        {
            return;
        }
        var recruit = this.Recruits[idx];
        var config = Store.Global.Config.Recruits[recruit.Tab];

        if (this.Gold < config.UpgradedCost)
        {
            return;
        }

        if((this.Facility.RecruitUsable & (1 << recruit.Tab)) == 0)
        {
            return;
        }

        // The cost is taken on both client and server before the state is set to Progress with the
        // tab's waiting term.
        AddGold(-config.UpgradedCost);

        recruit.NowState = RecruitInfo.State.Progress;
        recruit.Wait = config.UpgradedTerm;
        recruit.Type = config.Name;
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new TryRecruitPacket()
            {
                Idx = idx,
                Tab = recruit.Tab,
            });
        }
        else
        {
            // On the server, the athlete is created immediately from record 0's patch.
            // HandleRecruit reveals it by moving the slot to Result once Wait reaches zero.
            recruit.Result = config.CreateAthlete(Store.Global.Get<TodayData>(0).Patch, new UnityRandom());
            NetworkHandler.Instance.BroadcastToClient(new SyncRecruitPacket()
            {
                Recruits = this.Recruits,
                ID = this.ID,
            });
        }
    }

    /// <summary>
    /// Discards a slot's result and empties it. On the server, the athlete's name goes back into
    /// record 0's name pool before the result is cleared.
    /// </summary>
    public void RemoveRecruit(int idx)
    {
        if (idx < 0 || idx >= this.Facility.RecruitLimit)
        {
            return;
        }
        var recruit = this.Recruits[idx];
        if (recruit.Result == null)
        {
            return;
        }
        recruit.NowState = RecruitInfo.State.Empty;
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            recruit.Result = null;
            NetworkHandler.Instance.SendToServer(new RemoveRecruitPacket()
            {
                Idx = idx,
            });
        }
        else
        {
            Store.Global.Get<TodayData>(0).UnpublishName(recruit.Result.Name);
            recruit.Result = null;
            NetworkHandler.Instance.BroadcastToClient(new SyncRecruitPacket()
            {
                Recruits = this.Recruits,
                ID = this.ID,
            });
        }
    }

    /// <summary>
    /// Signs a revealed recruit. It requires a free athlete place, bit 8 of today's flags, the
    /// Result state and enough gold for the salary.
    /// </summary>
    public void Recruit(int idx)
    {
        if (idx < 0 || idx >= this.Facility.RecruitLimit)
        {
            return;
        }
        var recruit = this.Recruits[idx];
        var team = Store.Global.Get<TeamInfo>(this.ID);
        if (Facility.AthleteLimit == team.Athletes.Count)
        {
            return;
        }
        // StartSeason sets bit 8 on days 1–6 and on the days between the two league halves, so
        // signing is only possible in those windows.
        if ((this.TodayType & (1 << 8)) == 0)
        {
            return;
        }

        if (recruit.NowState != RecruitInfo.State.Result)
        {
            return;
        }

        if (this.Gold < recruit.Result.Salary)
        {
            return;
        }

        // The slot is emptied on both sides, but only the server pays the salary and adds the
        // athlete to the store and the team.
        recruit.NowState = RecruitInfo.State.Empty;

        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new RecruitPacket()
            {
                Idx = idx,
            });
        }
        else
        {
            AddGold(-recruit.Result.Salary);
            Store.Global.AddFirst(recruit.Result);
            NetworkHandler.Instance.BroadcastToClient(new AddAthletePacket()
            {
                ID = recruit.Result.ID,
                Athlete = recruit.Result,
            });
            team.AddAthlete(recruit.Result);
            if (!NetworkHandler.Instance.State.IsInGame())
            {
                EventHandler.Publish(new RecruitEvent
                {
                    ID = recruit.Result.ID,
                });
            }
            recruit.Result = null;
            NetworkHandler.Instance.BroadcastToClient(new SyncRecruitPacket()
            {
                Recruits = this.Recruits,
                ID = this.ID,
            });
        }
    }

    /// <summary>
    /// Advances the shared record. Day 48 rolls over into a new season, while any other day
    /// increments Day, resets Run, broadcasts the time and processes the new day.
    /// </summary>
    public static void ToNext(IRandomInterface rand)
    {
        var shared = Store.Global.Get<TodayData>(0);
        do
        {
            if (shared.Time.Day == 48)
            {
                ToNextSeason(rand);
            }
            else
            {
                shared.Time.Day++;
                shared.Time.Run = 0;
                NetworkHandler.Instance.BroadcastToClient(new SyncDayPacket()
                {
                    Time = shared.Time,
                });
                ProcessDay(rand);
            }
        } while ((shared.TodayType & 7) == 1);
    }

    /// <summary>
    /// Names are a backtick followed by a name index. When the pool is empty, a random index is
    /// returned and may repeat a name already in use.
    /// </summary>
    public string PublishName()
    {
        if (RemainNames.Count == 0)
        {
            return "`" + Random.Range(0, I18n.Info.NameCount);
        }
        var r = RemainNames[RemainNames.Count - 1];
        RemainNames.RemoveAt(RemainNames.Count - 1);
        return "`" + r;
    }
    /// <summary>
    /// IsUnpublishedName and UnpublishName parse everything after the first character as an
    /// integer, so they expect strings in the form PublishName produces.
    /// </summary>
    public bool IsUnpublishedName(string s)
    {
        var value = int.Parse(s.Substring(1));
        return RemainNames.Contains(value);
    }

    public void UnpublishName(string s)
    {
        var value = int.Parse(s.Substring(1));
        this.RemainNames.Insert(0, value);
    }

    /// <summary>
    /// Builds the first season on record 0 and points every other record's Time and Days at the
    /// same objects. It then processes the first day and marks every athlete of UseKey teams as
    /// first team.
    /// </summary>
    public static void StartGame(IRandomInterface rand)
    {
        Store.Global.Get<TodayData>(0).StartSeason(rand);
        foreach (var today in Store.Global.GetAll<TodayData>().Skip(1))
        {
            today.Time = Store.Global.Get<TodayData>(0).Time;
            today.Days = Store.Global.Get<TodayData>(0).Days;
        }
        ProcessDay(rand);
        foreach (var t in Store.Global.Query<TeamInfo>(t => t.UseKey))
        {
            foreach (var a in t.Athletes)
            {
                a.Belong = AthleteBelong.FirstTeam;
            }
        }
    }

    /// <summary>
    /// Runs the shared step once on record 0, then the personal step on every record, record 0
    /// included.
    /// </summary>
    public static void ProcessDay(IRandomInterface rand)
    {
        Store.Global.Get<TodayData>(0).CommonProcessDay(rand);
        foreach (var today in Store.Global.GetAll<TodayData>())
        {
            today.PersonalProcessDay(rand);
        }
    }

    /// <summary>
    /// Creates the season's competitions and lays out the Days calendar. The low three bits hold
    /// the day kind: 0 is a free day, 2 a match day, 3 the settlement day, and 1 a day that ToNext
    /// steps over. Higher bits mark events: 3 patch, 4 roster, 5 recruit start, 6 recruit end, 7
    /// championship, 8 signing allowed, 9 sponsor offers, 10 balance patch, 11 and 12 meta reports.
    /// </summary>
    public void StartSeason(IRandomInterface rand)
    {
        InitLeague(rand);
        this.EventLast = 0;

        var plus = Store.Global.Get<GamePlusData>(0);
        var term = plus == null ? PatchTerm.Normal : plus.Term;
        for (int i = 1; i <= 6; i++)
        {
            // Days 1–6 start as signing days with no match.
            this.Days[i] = 0b100_000_000;
        }

        // In a first season without GamePlusData, day 2 becomes a match day with a practice
        // schedule that has team 0 on the red side.
        if (this.Time.Season == FirstSeason && Store.Global.Get<GamePlusData>(0) == null)
        {
            this.Days[2] += 1 << 1;
            Store.Global.Add(new MatchSchedule()
            {
                Round = 0,
                BlueTeam = null,
                RedTeam = Store.Global.Get<TeamInfo>(0),
                Date = new SeasonTime(FirstSeason, 2),
                NeedWin = 1,
                PlayerCount = 2,
                Competition = null,
                MatchInfoKey = "match.practice",
            });
        }

        // 리그, 대회
        int teamCount = (Store.Global.Get<TeamInfo>(0).Participating as League).Teams.Count;
        int startDay = 7;
        // Counts a round robin: each team meets teamCount - 1 opponents, scaled by Round / 2
        // (Round is 2 by default). For example, 8 teams with Round 2 give 7 matches per half.
        int leagueMatch = (teamCount - 1) * (Store.Global.Get<MultiplayData>(0)?.League?.Round ?? 2) / 2;
        // With 7 matches per half: matches fall on days 7–13 (finalMatch 13), days 14–19 are free,
        // the second half runs on days 20–26 (preSeasonLimit 20, playoff 26), and day 27 is free.
        // Days 28–30 are skipped, day 31 is the settlement day, day 32 is free and days 33–47 are
        // skipped.
        int finalMatch = startDay - 1 + leagueMatch;
        int preSeasonLimit = finalMatch + 7;
        this.AfterStart = preSeasonLimit;
        int playoff = preSeasonLimit - 1 + leagueMatch;

        for (int i = startDay; i <= finalMatch; i++)
        {
            this.Days[i] = 1 << 1; // 경기 있는 날
        }

        this.WarnSalaryDay = finalMatch + 1;
        for (int i = finalMatch + 1; i < preSeasonLimit; i++)
        {
            this.Days[i] = 0;
        }
        for (int i = preSeasonLimit; i <= playoff; i++)
        {
            this.Days[i] = 1 << 1; // 경기 있는 날
        }
        this.Days[playoff + 1] = 0;
        for (int i = playoff + 2; i < playoff + 5; i++)
        {
            this.Days[i] = 1;
        }
        this.Days[playoff + 5] = 0b11; // 결산정산
        this.Days[playoff + 6] = 0;
        for (int i = playoff + 7; i < 48; i++)
        {
            this.Days[i] = 1;
        }

        // Only with no network connection, the championship overwrites days 36–43: a championship
        // flag on day 36, matches on days 37–41, settlement on day 42 and a free day 43.
        if (NetworkHandler.Instance.State == NetworkConnectState.None)
        {
            int championship = 36;
            this.Days[championship] = 0;
            this.Days[championship] = 1 << 7; // 챔피언십
            for (int i = championship + 1; i < championship + 6; i++)
            {
                this.Days[i] = 1 << 1; // 경기 있는 날
            }
            this.Days[championship + 6] = 0b11; // 결산정산
            this.Days[championship + 7] = 0;
        }
        this.Days[48] = 0;

        // Event bits are ORed on after the day kinds are set, so they keep the kind written above.
        this.Days[1] |= 1 << 5;
        this.Days[5] |= 1 << 9;
        this.Days[startDay - 1] |= 1 << 6;
        this.Days[startDay] |= 1 << 4; // 로스터 짜기
        this.Days[finalMatch + 1] |= 1 << 5;
        // With PatchTerm.None, the mid-season patch between the halves is left out. The day-48
        // patch bit is always set.
        if (term != PatchTerm.None)
        {
            this.Days[finalMatch + 1] |= 1 << 3; // 패치노트 추가.
        }
        this.Days[preSeasonLimit - 1] |= 1 << 6;
        for (int i = finalMatch + 1; i <= preSeasonLimit - 1; i++)
        {
            this.Days[i] |= 1 << 8;
        }
        this.Days[preSeasonLimit] |= 1 << 4; // 로스터 짜기
        this.Days[48] |= 1 << 3;
        // The meta reports fall in the middle of each league half, for example days 7 + 3 = 10 and
        // 20 + 3 = 23 with 7 matches per half.
        this.Days[startDay + leagueMatch / 2] |= 1 << 11;
        this.Days[preSeasonLimit + leagueMatch / 2] |= 1 << 12;
        // With frequent patches, these same mid-half days also get a balance patch that adds no
        // champion.
        if (term == PatchTerm.Often)
        {
            this.Days[startDay + leagueMatch / 2] |= 1 << 10;
            this.Days[preSeasonLimit + leagueMatch / 2] |= 1 << 10;
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncDaysPacket
        {
            Days = this.Days,
        });
    }

    /// <summary>
    /// Attaches the runtime Config and fills null collections with defaults. MaxActivity and
    /// MaxStrategy values of zero are raised to 1.
    /// </summary>
    public override void Init(Config config, Store store)
    {
        this.Config = config;
        if (this.Sponsers == null)
        {
            this.Sponsers = new List<TFM.Sponser>();
        }

        if (this.Items == null)
        {
            this.Items = new List<int>[] { new() { 0 }, new() { 0 }, new() { 0 }, new() { 0 } };
        }
        if (this.Equip == null)
        {
            this.Equip = new int[4];
        }
        if (this.Materials == null)
        {
            this.Materials = new int[4];
        }

        if (this.Facility.MaxActivity == 0)
        {
            this.Facility.MaxActivity = 1;
            this.RemainActivity = 1;
        }
        if (this.Facility.MaxStrategy == 0)
        {
            this.Facility.MaxStrategy = 1;
        }

        // If a calendar not yet past day 35 has the championship flag alone on day 35, the
        // championship is laid out again on days 36–43.
        if (this.Time.Day < 35 && Days[35] == 1 << 7)
        {
            int teamCount = (store.Get<TeamInfo>(0).Participating as League).Teams.Count;
            int leagueMatch = (teamCount - 1) * (Store.Global.Get<MultiplayData>(0)?.League?.Round ?? 2) / 2;
            // This sum equals playoff + 5 from StartSeason, so the league settlement day is set
            // back to kind 3. With 7 matches per half it is 17 + 14 = 31.
            int day = 7 - 1 + leagueMatch + 7 - 1 + leagueMatch + 5;

            Days[day] = 3;

            int championship = 36;
            this.Days[championship] = 0;
            this.Days[championship] = 1 << 7; // 챔피언십
            for (int i = championship + 1; i < championship + 6; i++)
            {
                this.Days[i] = 1 << 1; // 경기 있는 날
            }
            this.Days[championship + 6] = 0b11; // 결산정산
            this.Days[championship + 7] = 0;
        }
    }

    /// <summary>
    /// Does nothing when the multiplayer league turns patches off. Otherwise it gets the balance
    /// patches, optionally moves to the next champion patch, applies the balance patches and
    /// announces the result to every record.
    /// </summary>
    public void PatchGame(bool isAddChamp)
    {
        var isPatch = Store.Global.Get<MultiplayData>(0)?.League?.IsPatch ?? true;
        if (!isPatch)
        {
            return;
        }
        var patchs = Store.Global.Get<ChampionPatch>(0).Patch(Config.Game);
        if (isAddChamp)
        {

            var addNew = Store.Global.Get<MultiplayData>(0)?.League?.AddNewChampion ?? true;
            // Raising Patch adds new champions. Going from fewer than 30 to 30 or more in one step
            // also posts news matching BanpickRule's threshold.
            if (addNew)
            {
                var prePatch = Store.Global.Config.Game.GetChampionsByPatch(Patch).Count;
                Patch++;
                NetworkHandler.Instance.BroadcastToClient(new SyncPatchPacket()
                {
                    Patch = Patch,
                });
                var afterPatch = Store.Global.Config.Game.GetChampionsByPatch(Patch).Count;
                if (prePatch < 30 && afterPatch >= 30)
                {
                    AddNews("change_4v4_mid");
                }
            }
        }
        // Taken after any increment, so it lists the champions added at the current Patch value.
        var newChampions = isAddChamp ? Config.Game.GetNowPatched(Patch) : new List<string>();
        foreach (var p in patchs)
        {
            Store.Global.Get<ChampionPatch>(0).ApplyPatch(p);
        }
        // When there are no new champions and no balance changes, no news is posted and the
        // network is not reset.
        if (newChampions.Count == 0 && patchs.Count == 0)
        {
            return;
        }

        foreach (var today in Store.Global.GetAll<TodayData>())
        {
            today.AddNews(new PatchNews(this.Time, newChampions, patchs));
        }
        Store.Global.SoftResetNetwork();
    }

    /// <summary>
    /// Builds the news keys from the short key. For example, "recruit_end" becomes
    /// "news.recruit_end.title" and "news.recruit_end.contents".
    /// </summary>
    public void AddNews(string key)
    {
        AddNews(key, new Dictionary<string, string>(), new Dictionary<string, string>());
    }
    public void AddNews(string key, Dictionary<string, string> titleParam, Dictionary<string, string> contentsParam)
    {
        var message = new News(this.Time, key: "news." + key + ".title", titleParam: titleParam, contentsKey: "news." + key + ".contents", contentsParam: contentsParam);
        this.AddNews(message);
    }
    /// <summary>
    /// Picks a random reporter index from the size of the localized reporter table.
    /// </summary>
    public void AddInterview(string key, List<int> types, TeamInfo enemy)
    {
        int size = I18n.Info.Table.GetSize("news.interview.reporter");
        int r = Random.Range(0, size);
        this.AddNews(new InterviewNews(this.Time, key, r, types));
    }

    /// <summary>
    /// Removes the oldest unread item, so News must not be empty. A client forwards the removal to
    /// the server.
    /// </summary>
    public void RemoveNews()
    {
        this.News.RemoveAt(0);
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer(new RemoveNewsPacket());
        }
    }

    /// <summary>
    /// Adds the item to both the unread queue and the history, and broadcasts it tagged with this
    /// record's ID.
    /// </summary>
    public void AddNews(News news)
    {
        this.News.Add(news);
        this.NewsAll.Add(news);
        NetworkHandler.Instance.BroadcastToClient(new AddNewsPacket
        {
            ID = this.ID,
            News = news,
        });
    }

    /// <summary>
    /// Runs the daily step of every recruited athlete still waiting in a slot and counts down
    /// searches in progress. For example, Wait 3 set on day d turns into a Result with NeedCheck on
    /// day d + 3.
    /// </summary>
    private void HandleRecruit(IRandomInterface rand)
    {
        foreach (var r in this.Recruits)
        {
            r.Result?.ProcessDay(rand);
            if (r.NowState == RecruitInfo.State.Progress)
            {
                r.Wait--;
                if (r.Wait == 0)
                {
                    r.NeedCheck = true;
                    r.NowState = RecruitInfo.State.Result;
                }
            }
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncRecruitPacket()
        {
            ID = this.ID,
            Recruits = this.Recruits,
        });
    }

    /// <summary>
    /// Subtracts EquipSpeed from each active job and finishes it once the remaining work reaches
    /// zero or less. For example, work 12 at speed 5 goes 7, 2, -3 and is done on the third day.
    /// </summary>
    private void HandleMaking()
    {
        foreach (var m in this.Makings)
        {
            if (m.State == MakingState.Making)
            {
                m.RemainWork -= Facility.EquipSpeed;
                if (m.RemainWork <= 0)
                {
                    m.State = MakingState.Done;
                }
            }
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncMakingPacket()
        {
            ID = this.ID,
            Makings = Makings,
        });
    }

    /// <summary>
    /// Applies any signed amount without bounds and broadcasts the new total.
    /// </summary>
    public void AddGold(int add)
    {
        this.Gold += add;
        NetworkHandler.Instance.BroadcastToClient(new SyncGoldPacket()
        {
            ID = this.ID,
            Gold = this.Gold,
        });
    }

    /// <summary>
    /// Adds to one material count and broadcasts that count alone.
    /// </summary>
    public void AddMaterial(int idx, int add)
    {
        this.Materials[idx] += add;
        NetworkHandler.Instance.BroadcastToClient(new SyncMaterialPacket()
        {
            ID = this.ID,
            Index = idx,
            Count = this.Materials[idx],
        });
    }

    /// <summary>
    /// Refreshes the league rank in NowSeasonStat, then checks each undecided sponsor's condition.
    /// A failed condition posts news. A met condition pays income, four material amounts and an
    /// optional item, then posts news. Decided sponsors are skipped, so each pays out only once.
    /// </summary>
    private void HandleSponser()
    {
        var team = Store.Global.Get<TeamInfo>(this.ID);

        if (team.Participating is League l)
        {
            this.NowSeasonStat.Rank = l.GetRank(team);
        }

        foreach (var s in this.Sponsers)
        {
            if (s.State != TFM.SponserState.None)
            {
                continue;
            }
            if (s.Condition.State(this.ID) == TFM.SponserState.Failed)
            {
                s.State = TFM.SponserState.Failed;
                this.AddNews(new News(this.Time, key: "news.sponser_failed.title", titleParam: new Dictionary<string, string>() { { "sponser", s.Name } }, contentsKey: "news.sponser_failed.contents", contentsParam: new Dictionary<string, string>() { { "sponser", s.Name } }));
            }
            else if (s.Condition.State(this.ID) == TFM.SponserState.Succeed)
            {
                s.State = TFM.SponserState.Succeed;
                this.AddGold(s.Income);
                for (int i = 0; i < 4; i++)
                {
                    this.AddMaterial(i, s.Materials[i]);
                }

                if (s.Item != null)
                {
                    this.AddItem(s.Item.Type, s.Item.ID);
                }
                this.AddNews(new News(this.Time, key: "news.sponser_succeed.title", titleParam: new Dictionary<string, string>() { { "sponser", s.Name } }, contentsKey: "news.sponser_succeed.contents", contentsParam: new Dictionary<string, string>() { { "sponser", s.Name }, { "gold", s.Income.ToString() } }));
            }
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncSponserPacket()
        {
            ID = this.ID,
            Sponsers = this.Sponsers,
            NowSeasonStat = this.NowSeasonStat,
        });
    }

    /// <summary>
    /// Runs only in a first season without GamePlusData. It posts tutorial news on days 2, 3, 4, 8,
    /// 9 and 10 and grants item 1 of type 3 on day 3.
    /// </summary>
    private void HandleTutorial()
    {
        if (this.Time.Season != FirstSeason || Store.Global.Get<GamePlusData>(0) != null)
        {
            return;
        }

        if (this.Time.Day == 2)
        {
            this.AddNews(key: "tutorial_recruit");
            var teams = Store.Global.Get<TeamInfo>(0).Participating.Teams;
            // The practice news offers the three teams, other than team 0, with the lowest Attack
            // + Defence.
            teams = teams.Where(t => t.ID != 0).OrderBy(t => t.Attack + t.Defence).Take(3).ToList();
            this.AddNews(new PracticeNews(new SeasonTime(this.Time.Season, this.Time.Day), teams));
        }

        if (this.Time.Day == 3)
        {
            this.AddNews(key: "tutorial_equipment");
            AddItem(3, 1);
        }

        if (this.Time.Day == 4)
        {
            this.AddNews(key: "tutorial_simulation");
        }

        if (this.Time.Day == 8)
        {
            this.AddNews(key: "tutorial_champion_stat");
        }

        if (this.Time.Day == 9)
        {
            this.AddNews(key: "tutorial_team_stat");
        }

        if (this.Time.Day == 10)
        {
            this.AddNews(key: "tutorial_research");
        }
    }

    /// <summary>
    /// Runs the day after settlement, using LastResult. If the team took part, a result event
    /// reports its rank and the wins and losses counted from that competition's game stats. Each
    /// prize whose team matches this record then pays gold and posts news; first and second place
    /// also grant an item. One team can collect several prizes.
    /// </summary>
    private void GiveReward()
    {
        var result = this.LastResult;
        var team = Store.Global.Get<TeamInfo>(this.ID);
        if (result.Competition.Teams.Contains(team))
        {
            var games = Store.Global.Query<GameStat>(g => (g.BlueTeam.ID == ID || g.RedTeam.ID == ID) && g.Schedule?.Competition == result.Competition);
            int win = games.Count(g => (g.BlueTeam.ID == ID && g.BlueScore > g.RedScore) || (g.RedTeam.ID == ID && g.RedScore > g.BlueScore));
            int lose = games.Count(g => (g.BlueTeam.ID == ID && g.BlueScore < g.RedScore) || (g.RedTeam.ID == ID && g.RedScore < g.BlueScore));

            EventHandler.Publish(new LeagueResultEvent
            {
                ID = this.ID,
                Level = result.Competition.Info.Level,
                Rank = result.Competition.GetRank(team),
                WinGame = win,
                LoseGame = lose,
            });
        }
        if (result.Winner.ID == this.ID)
        {
            this.AddGold(result.WinnerGold);
            AddItem(result.WinnerItemType, result.WinnerItemID);
            AddNews(new News(this.Time, key: "news.win_prize.title", titleParam: new Dictionary<string, string>() { { "competition", result.Competition.Info.Name } }, contentsKey: "news.win_prize.contents", contentsParam: new Dictionary<string, string>() { { "competition", result.Competition.Info.Name }, { "gold", result.WinnerGold.ToString() } }));
        }
        if (result.Second.ID == this.ID)
        {
            AddGold(result.SecondGold);
            AddItem(result.SecondItemType, result.SecondItemID);
            AddNews(new News(Time, key: "news.second_prize.title", titleParam: new Dictionary<string, string>() { { "competition", result.Competition.Info.Name } }, contentsKey: "news.second_prize.contents", contentsParam: new Dictionary<string, string>() { { "competition", result.Competition.Info.Name }, { "gold", result.SecondGold.ToString() } }));

        }

        if (result.MostKillTeam.ID == this.ID)
        {
            AddGold(result.KillGold);
            AddNews(new News(Time, "news.kill_prize.title", new Dictionary<string, string> { { "competition", result.Competition.Info.Name } }, contentsKey: "news.kill_prize.contents", contentsParam: new Dictionary<string, string> { { "athlete", result.MostKill.Name }, { "competition", result.Competition.Info.Name }, { "gold", result.KillGold.ToString() } }));
        }

        if (result.MostAssistTeam.ID == this.ID)
        {
            AddGold(result.AssistGold);
            AddNews(new News(Time, key: "news.assist_prize.title", titleParam: new Dictionary<string, string> { { "competition", result.Competition.Info.Name } }, contentsKey: "news.assist_prize.contents", contentsParam: new Dictionary<string, string> { { "athlete", result.MostAssist.Name }, { "competition", result.Competition.Info.Name }, { "gold", result.AssistGold.ToString() } }));
        }

    }

    /// <summary>
    /// Sets the day's start time with minutes at zero, based on a random roll.
    /// </summary>
    private void SetHourMinute(IRandomInterface rand)
    {
        int r = rand.Range(0, 2);
        if (r == 0)
        {
            this.Hour = 15;
            this.Minute = 0;
        }
        else if (r == 1)
        {
            this.Hour = 18;
            this.Minute = 0;
        }
        else
        {
            this.Hour = 21;
            this.Minute = 0;
        }
    }

    /// <summary>
    /// Carries whole hours out of the minutes. For example, 18:50 plus 25 gives 19:15. Hours are
    /// not wrapped at 24.
    /// </summary>
    public void AddMinute(int minute)
    {
        this.Minute += minute;
        this.Hour += this.Minute / 60;
        this.Minute %= 60;
    }

    /// <summary>
    /// Uses the four athletes with the highest Attack + Defence. StatLevel is their integer mean
    /// and ExpLevel their highest BestExp. For example, totals 30, 28, 25 and 20 give 103 / 4 = 25.
    /// With no athletes, both values stay as they were.
    /// </summary>
    private void HandleStatSum()
    {
        var l = new List<Athlete>(Store.Global.Get<TeamInfo>(this.ID).Athletes);
        var ls = l.OrderBy(a => -(a.Attack + a.Defence)).Take(4);
        if (ls.Count() == 0)
        {
            return;
        }
        this.StatLevel = ls.Sum(b => b.Attack + b.Defence) / ls.Count();
        this.ExpLevel = ls.Max(b => b.BestExp);
        NetworkHandler.Instance.BroadcastToClient(new SyncStatSumPacket()
        {
            ID = this.ID,
            StatLevel = StatLevel,
            ExpLevel = ExpLevel,
        });
    }

    /// <summary>
    /// On a day when team 0 has a schedule without an event match, there is a 5% chance of a global
    /// ban. The ban is only possible with fewer than 4 players or more than 12 champions.
    /// </summary>
    private void HandleEvent(IRandomInterface rand)
    {
        var sche = Store.Global.QuerySingle<MatchSchedule>(s => ((s.BlueTeam?.ID == 0 || s.RedTeam?.ID == 0) && s.Date.Season == this.Time.Season && s.Date.Day == this.Time.Day));
        if (sche != null && sche.EventMatch == null)
        {
            //글로벌밴
            var champs = Store.Global.Config.Game.GetChampionsByPatch(this.Patch);
            if (this.PlayerCount < 4 || champs.Count > 12)
            {
                if (rand.Range(0f, 1f) <= 0.05f)
                {
                    var patch = Store.Global.Get<ChampionPatch>(0);
                    // Sorts by use count in descending order, so the ban is drawn at random from
                    // the more-used half. Every record gets the news, while the ban itself is
                    // stored on the record running this (record 0).
                    champs.Sort((l, r) => patch.GetUseCount(Store.Global.Config.Game.GetChampionIndex(r.Name)).CompareTo(patch.GetUseCount(Store.Global.Config.Game.GetChampionIndex(l.Name))));
                    var champ = champs.Take(champs.Count / 2).ToList().RandomSelect(rand);
                    GlobalBan = champ.Name;
                    foreach (var today in Store.Global.GetAll<TodayData>())
                    {
                        today.AddNews(new GlobalBanNews(this.Time, champ.Name));
                    }
                    NetworkHandler.Instance.BroadcastToClient(new SyncGlobalBanPacket()
                    {
                        GlobalBan = GlobalBan,
                    });
                }
            }
        }
    }

    /// <summary>
    /// Runs once per day on record 0. It clears the ban, picks the start time and may roll a new
    /// ban; on kind-1 days it stops there. Otherwise it runs every team's and athlete's daily step,
    /// then the patch and report flags. On day 48 of a networked game it also moves the league up
    /// to the next level's config, if one exists.
    /// </summary>
    private void CommonProcessDay(IRandomInterface rand)
    {
        GlobalBan = null;
        NetworkHandler.Instance.BroadcastToClient(new SyncGlobalBanPacket()
        {
            GlobalBan = GlobalBan,
        });
        SetHourMinute(rand);
        HandleEvent(rand);
        if ((TodayType & 7) == 1)
        {
            return;
        }
        foreach (var k in Store.Global.GetAll<TeamInfo>())
        {
            k.ProcessDay(rand);
        }

        foreach (var a in Store.Global.GetAll<Athlete>())
        {
            a.ProcessDay(rand);
        }
        // The champion patch runs before the balance-only patch, so a day carrying both flags
        // patches twice.
        if ((TodayType & 1 << 3) != 0)
        {
            PatchGame(true);
        }
        if ((TodayType & (1 << 11)) != 0)
        {
            AddNews(new MetaReportNews(Time, "pre"));
        }
        if ((TodayType & (1 << 12)) != 0)
        {
            AddNews(new MetaReportNews(Time, "after"));
        }
        if ((TodayType & 1 << 10) != 0)
        {
            PatchGame(false);

        }
        if (this.Time.Day == 48 && NetworkHandler.Instance.State.IsInGame())
        {
            // 멀티의 경우
            var leagueinfo = Store.Global.Get<LeagueInfo>(0);
            var newConfig = Store.Global.Config.GetCompetitionConfigByLevel(leagueinfo.Level + 1) as LeagueConfig;
            if (newConfig != null)
            {
                leagueinfo.Level = newConfig.Level;
                leagueinfo.GoldBase = newConfig.GoldBase;
                leagueinfo.MaterialBase = newConfig.MaterialBase;
                leagueinfo.Sponser = newConfig.SponserRange;
                NetworkHandler.Instance.BroadcastToClient(new SyncLeagueInfoPacket()
                {
                    Level = leagueinfo.Level,
                    GoldBase = leagueinfo.GoldBase,
                    MaterialBase = leagueinfo.MaterialBase,
                    Sponser = leagueinfo.Sponser,
                });
            }
        }
    }

    /// <summary>
    /// Refills the daily simulation and activity allowances from the facility and resets streaming.
    /// </summary>
    private void HandleDailyAction()
    {
        this.RemainSimulation = this.Facility.SimulationLimit;
        this.RemainActivity = this.Facility.MaxActivity;
        this.StreamingCount = 0;
        NetworkHandler.Instance.BroadcastToClient(new SyncDailyActionPacket()
        {
            ID = this.ID,
            RemainSimulation = this.RemainSimulation,
            RemainActivity = this.RemainActivity,
            StreamingCount = this.StreamingCount,
        });
    }

    /// <summary>
    /// Returns early during a playoff if the team ranks in the lower half, for example rank 5–8 of
    /// 8. Otherwise it fills the roster up to PlayerCount and posts roster news.
    /// </summary>
    private void HandleRoster()
    {
        var team = Store.Global.Get<TeamInfo>(this.ID);
        var competition = team.Participating;

        if (competition is League l1 && l1.Playoff != null && l1.GetRank(team) > l1.Teams.Count / 2)
        {
            return;
        }
        var champs = Store.Global.Config.Game.GetChampionsByPatch(this.Patch);
        if (team.Athletes.Count < this.PlayerCount)
        {
            // Each filler athlete has stat 1, one random champion from the current patch, salary
            // 10 and age 19, and is added to the store before joining the team.
            while (team.Athletes.Count < this.PlayerCount)
            {
                var stat = new AthleteStat()
                {
                    Attack = ExpValue.ByStatValue(1),
                    Defence = ExpValue.ByStatValue(1),
                    Exp = new List<ChampionExp>()
                    {
                        new ChampionExp() { Name = champs.RandomSelect(new UnityRandom()).Name, Value = ExpValue.ByChampValue(1) }
                    },
                };

                var a = new Athlete(true, stat, new UnityRandom())
                {
                    Team = null,
                    Salary = 10,
                    Look = AthleteLooks.CreateRandom(this.Config.Hair, new UnityRandom()),
                    Result = new PlayerResult(),
                    Potential = 0,
                    Age = 19,
                    Properties = new List<AthleteProperty>() { AthleteProperty.Create("null") },
                };

                Store.Global.AddFirst(a);
                NetworkHandler.Instance.BroadcastToClient(new AddAthletePacket()
                {
                    ID = a.ID,
                    Athlete = a,
                }, true);
                team.AddAthlete(a);
            }
            AddNews(key: "sub_roster");
        }

        // The roster limit is PlayerCount + 1, with one extra at 4 players: 2 gives 3, 3 gives 4
        // and 4 gives 6.
        int final = this.PlayerCount + 1;
        if (this.PlayerCount == 4) final++;
        // The roster news stage is "playoff" in a playoff, "pre" before day 10, "after" otherwise,
        // and "championship" outside a league.
        if (competition is League l)
        {
            if (l.Playoff != null)
            {
                this.AddNews(new RosterNews(this.Time, l.Info.Name, this.Time.Season, this.PlayerCount, final, "playoff", team.Athletes));
            }
            else if (this.Time.Day < 10)
            {
                this.AddNews(new RosterNews(this.Time, l.Info.Name, this.Time.Season, this.PlayerCount, final, "pre", team.Athletes));
            }
            else
            {
                this.AddNews(new RosterNews(this.Time, l.Info.Name, this.Time.Season, this.PlayerCount, final, "after", team.Athletes));
            }
        }
        else
        {
            this.AddNews(new RosterNews(this.Time, competition.Info.Name, this.Time.Season, this.PlayerCount, final, "championship", team.Athletes));
        }
    }

    /// <summary>
    /// Reports athletes with a new training champion. A training report is added when Time.Week is
    /// 1 and Time.Month is at least 2.
    /// </summary>
    private void HandleTraining()
    {
        var newChampions = new List<Athlete>(Store.Global.Get<TeamInfo>(this.ID).Athletes.Where(a => a.TrainingNewChamp != null));
        if (newChampions.Count > 0)
        {
            this.AddNews(new NewChampionReportNews(this.Time, newChampions));
        }

        if (this.Time.Week == 1 && this.Time.Month >= 2)
        {
            var team = Store.Global.Get<TeamInfo>(this.ID);
            this.AddNews(new TrainingReportNews(this.Time, team.Athletes));
        }
    }

    /// <summary>
    /// Only for league teams, and not on days of kind 0. A gift then arrives with a 1-in-40 chance.
    /// </summary>
    private void HandleGift()
    {
        var team = Store.Global.Get<TeamInfo>(ID);
        if (team.Participating is not League l || (this.TodayType & 7) == 0)
        {
            return;
        }

        if (UnityEngine.Random.Range(0, 40) != 0)
        {
            return;
        }

        var c = Store.Global.Config.Gift;
        // The gift table is chosen by league level, clamped to the last entry.
        var target = c.ByLeagueLevel[Mathf.Min(c.ByLeagueLevel.Count - 1, l.Info.Level)];
        // The roll is weighted between materials and item levels 1–4. For example, Material 50
        // with item weights [30,15,4,1] and r = 70 leaves 20 after the material weight, which
        // falls within level 1.
        float sum = target.Material + target.ByItemLevel.Sum();
        float r = UnityEngine.Random.Range(0f, sum);
        int[] materials = new int[4];
        int itemType = -1, itemId = -1;
        if (r <= target.Material)
        {
            // 자재 중 2종류
            var list = new List<int>() { 0, 1, 2, 3 };
            new UnityRandom().Shuffle(list);
            // Two distinct material types each get 10–20 units.
            materials[list[0]] = UnityEngine.Random.Range(10, 21);
            materials[list[1]] = UnityEngine.Random.Range(10, 21);
        }
        else
        {
            r -= target.Material;
            for (int level = 1; level <= 4; level++)
            {
                if (r <= target.ByItemLevel[level - 1])
                {
                    var list = new List<ItemConfig>();
                    for (int type = 0; type < 4; type++)
                    {
                        // Candidates are craftable items of the rolled level, across all types,
                        // that are not yet owned. If none exist, there is no gift at all.
                        list.AddRange(this.Config.Items[type].Where(i => i.Level == level && i.FromMaking && !Items[type].Contains(i.ID)).ToList());
                    }

                    if (list.Count == 0)
                    {
                        return;
                    }
                    var item = list.RandomSelect(new UnityRandom());
                    itemId = item.ID;
                    itemType = (int)item.Type;
                    break;
                }
                r -= target.ByItemLevel[level - 1];
            }
        }

        if (itemType != -1)
        {
            AddItem(itemType, itemId, false);
        }

        for (int i = 0; i < 4; i++)
        {
            AddMaterial(i, materials[i]);
        }

        // The news credits a random athlete from the team, so the team needs at least one athlete
        // here.
        var athlete = team.Athletes.RandomSelect(new UnityRandom());
        AddNews(new GiftNews(Time, athlete.Name, itemType, itemId, materials));
    }

    /// <summary>
    /// Runs one record's daily steps. Allowances, sponsors, recruits and making are handled every
    /// day, including kind-1 days. Training, interviews, settlement and the remaining flags are
    /// handled only on other days.
    /// </summary>
    private void PersonalProcessDay(IRandomInterface rand)
    {
        HandleStatSum();
        HandleGift();
        HandleDailyAction();
        HandleSponser();
        HandleTutorial();
        if ((TodayType & 1 << 7) != 0)
        {
            HandleWorlds(rand);
        }
        HandleRecruit(rand);
        HandleMaking();
        // Day 42 is the offline championship settlement. If team 0 is in a tournament that it did
        // not win, an event-match request follows.
        if (Time.Day == 42) // 결산정산
        {
            if (TodayType == 0 || TodayType == 3)
            {
                if (!NetworkHandler.Instance.State.IsInGame() && Store.Global.Get<TeamInfo>(0).Participating is Tournament && Store.Global.Get<TeamInfo>(0).Participating.Winner.ID != 0)
                {
                    HandleEventMatch();
                }

            }
        }

        // Raises the player count on day 44, or on day 48 once an event match has set EventLast.
        if (Time.Day == Mathf.Max(44, EventLast)  && PlayerCount < 4)
        {
            var isExpand = Store.Global.Get<MultiplayData>(0)?.League?.IsExpand ?? true;
            if (isExpand)
            {
                PlayerCount++;
                NetworkHandler.Instance.BroadcastToClient(new SyncPlayerCountPacket()
                {
                    PlayerCount = PlayerCount,
                });
                if (PlayerCount == 3)
                {
                    AddNews(key: "change_3v3");
                }
                else
                {
                    AddNews(key: "change_4v4");
                }
            }
        }

        if ((TodayType & 7) == 1)
        {
            return;
        }
        HandleTraining();
        HandleInterview();
        HandleLeagueNews();

        // On the settlement day the season result is built. If this record is not the local
        // player, it is told to sync.
        if ((this.TodayType & 7) == 3) // 결산 대회면 리그 끝
        {
            this.SetSeasonResult();
            if (this.ID != NetworkHandler.PlayerIndex)
            {
                NetworkHandler.Instance.SendToPlayer(this.ID, new SyncSeasonResultPacket());
            }
        }

        // GiveReward reads the LastResult built on the previous day.
        if ((this.YesterdayType & 7) == 3)
        {
            this.GiveReward();
        }

        if ((this.TodayType & 16) != 0)
        {
            HandleRoster();
        }

        if ((this.TodayType & 32) != 0)
        {
            var dayLimit = new SeasonTime(this.Time.Season, this.Time.Day + 5);
            this.AddNews(new RecruitStartNews(this.Time, dayLimit));
        }

        if ((TodayType & 64) != 0)
        {
            AddNews(key: "recruit_end");
        }
        if (this.Time.Day == 48)
        {
            Store.Global.Get<AIGrowthData>(0).AdjustLimit();
            this.AddNews(new ContractNews(this.Time));
        }

        // Sponsor offers use 9 random keys: four sponsors with the value 2, three with 1 and two
        // with 0. The reward conditions are reshuffled before each group, so conditions within a
        // group differ. This needs at least 4 reward entries.
        if ((this.TodayType & 1 << 9) != 0)
        {
            var keys = this.Config.Sponser.GetRandomKeys(9);
            var sponsers = new List<TFM.Sponser>();
            var selected = new List<SponserConditionConfigData>(this.Config.Sponser.RewardData);
            new UnityRandom().Shuffle(selected);
            for (int i = 0; i < 4; i++)
            {
                sponsers.Add(TFM.Sponser.Generate(this.Config, keys[i], selected[i].Key, 2));
            }
            new UnityRandom().Shuffle(selected);
            for (int i = 4; i < 7; i++)
            {
                sponsers.Add(TFM.Sponser.Generate(this.Config, keys[i], selected[i - 4].Key, 1));
            }
            new UnityRandom().Shuffle(selected);
            for (int i = 7; i < 9; i++)
            {
                sponsers.Add(TFM.Sponser.Generate(this.Config, keys[i], selected[i - 7].Key, 0));
            }
            new UnityRandom().Shuffle(sponsers);
            this.AddNews(new SponserNews(this.Time, sponsers));
        }
    }

    /// <summary>
    /// Creates a competition and champion stat for every league in the current season and
    /// broadcasts each one. Schedules are built only for competitions that contain team 0.
    /// </summary>
    private static void InitLeague(IRandomInterface rand)
    {
        var leagueArr = Store.Global.GetAll<LeagueInfo>();
        var competitions = new List<Competition>();

        foreach (var l in leagueArr)
        {
            var competition = l.CreateCompetition(Store.Global.Get<TodayData>(0).Time.Season);
            Store.Global.Add(competition);
            var stat = new CompetitionChampionStat(competition);
            Store.Global.Add(stat);
            var cData = new LeagueData()
            {
                TeamID = competition.Teams.Select(t => t.ID).ToList(),
                InfoID = l.ID,
                Season = competition.Season,
            };
            NetworkHandler.Instance.BroadcastToClient(new SyncNewCompetitionPacket()
            {
                Competition = cData,
                Stat = stat,
            });
            competitions.Add(competition);
        }
        foreach (var competition in competitions)
        {
            if (competition.Teams.Contains(Store.Global.Get<TeamInfo>(0))) // 유저가 있는 리그
            {
                var schedule = competition.CreateSchedule(rand, Store.Global.Get<MultiplayData>(0)?.League?.Round ?? 2);
                Store.Global.Add(schedule);
                var mData = schedule.Select(s => (MatchScheduleData)s).ToList();
                NetworkHandler.Instance.BroadcastToClient(new SyncNewSchedulePacket()
                {
                    Schedule = mData,
                });
            }
        }
    }

    /// <summary>
    /// Builds LastResult for this record's current competition. From day 41 on in an offline game,
    /// that is the season's tournament.
    /// </summary>
    public void SetSeasonResult()
    {
        // = 지금 진행 중인 시즌의 결과
        var season = this.Time.Season;
        var leagueArr = Store.Global.GetAll<LeagueInfo>(); //  2, 1, 0
        var result = new SeasonResult() { Season = season };
        var old = Store.Global.Get<TeamInfo>(this.ID).Participating;
        if (this.Time.Day >= 41 && !NetworkHandler.Instance.State.IsInGame())
        {
            var comp = Store.Global.QuerySingle<Competition>(x => x is Tournament && x.Season == this.Time.Season);
            result.Competition = comp;
            result.Name = comp.Info.Name;
            result.PlayerCount = this.PlayerCount;
            result.CreateSeasonResult(comp);
            this.LastResult = result;
            return;
        }

        // Otherwise it finds the league containing this team. The neighbour at i + 1 supplies
        // NextName and the promoted teams, and the neighbour at i - 1 supplies PreName and the
        // demoted teams. The end leagues lack one side.
        for (int i = 0; i < leagueArr.Count; i++)
        {
            var now = leagueArr[i];
            var competition = Store.Global.QuerySingle<Competition>(c => c.Info == now && c.Season == season);
            var league = competition as League;
            var promote = league.GetPromoted();
            var demote = league.GetDemoted();

            if (league.Teams.Find(t => t.ID == this.ID) != null)
            {
                result.Competition = league;
                result.Name = league.Info.Name;
                result.PlayerCount = this.PlayerCount;
                if (i < leagueArr.Count - 1)
                {
                    result.NextName = leagueArr[i + 1].Name;
                    result.Promote = new List<TeamInfo>(promote);
                }

                if (i > 0)
                {
                    result.PreName = leagueArr[i - 1].Name;
                    result.Demote = new List<TeamInfo>(demote);
                }
                result.CreateSeasonResult(league);
            }
        }

        this.LastResult = result;
    }

    /// <summary>
    /// For each adjacent pair, the promoted teams of arr[i] move into arr[i + 1] and the demoted
    /// teams of arr[i + 1] move into arr[i]. Both lists are taken from the season's competitions
    /// before either team list changes.
    /// </summary>
    private static void PromoteDemote()
    {
        var arr = Store.Global.GetAll<LeagueInfo>(); // 2, 1, 0
        var time = Store.Global.Get<TodayData>(0).Time;

        for (int i = 0; i < arr.Count - 1; i++)
        {
            var now = arr[i];
            var nxt = arr[i + 1];

            var c1 = Store.Global.QuerySingle<Competition>(c => c.Info == now && c.Season == time.Season) as League;
            var c2 = Store.Global.QuerySingle<Competition>(c => c.Info == nxt && c.Season == time.Season) as League;
            var promoted = c1.GetPromoted();
            var demoted = c2.GetDemoted();
            now.Teams.RemoveAll(t => promoted.Contains(t));
            nxt.Teams.RemoveAll(t => demoted.Contains(t));
            nxt.Teams.AddRange(promoted);
            now.Teams.AddRange(demoted);
        }
    }

    /// <summary>
    /// Offline only. It seeds a worlds tournament from the level-4 league and the Worlds pool.
    /// </summary>
    private void HandleWorlds(IRandomInterface rand)
    {
        if (NetworkHandler.Instance.State.IsInGame())
        {
            return;
        }

        var team = Store.Global.Get<TeamInfo>(0);
        var winners = new List<TeamInfo>();
        var secs = new List<TeamInfo>();
        var thds = new List<TeamInfo>();
        var league = Store.Global.QuerySingle<Competition>(l => l.Info.Level == 4 && l.Season == this.Time.Season);


        // If team 0 played in the finished level-4 league, a top-three finish adds a roster flag
        // for the next day and publishes GoWorldsEvent, while a lower finish requests an event
        // match. The league's top three are then seeded.
        if (team.Participating == league && league.IsEnd && league.Info.Level == 4)
        {
            if (league.GetRank(team) <= 3)
            {
                this.Days[this.Time.Day + 1] |= 1 << 4;
                EventHandler.Publish(new GoWorldsEvent());
            }
            else
            {
                HandleEventMatch();
            }

            var w = league.Teams.Find(t => league.GetRank(t) == 1);
            var s = league.Teams.Find(t => league.GetRank(t) == 2);
            var t = league.Teams.Find(t => league.GetRank(t) == 3);
            winners.Add(w);
            secs.Add(s);
            thds.Add(t);
        }
        else
        {
            // Otherwise, three of the league's four strongest teams by Stat are drawn in random
            // order and seeded, and an event match is requested.
            var strongest = new List<TeamInfo>(league.Teams);
            strongest.Sort((l, r) => r.Stat.CompareTo(l.Stat));
            strongest = strongest.Take(4).ToList();
            rand.Shuffle(strongest);
            winners.Add(strongest[0]);
            secs.Add(strongest[1]);
            thds.Add(strongest[2]);
            HandleEventMatch();

        }

        // Worlds teams are ranked by Stat in groups of four. One random team from each of the
        // first three groups is left out of its group, and the third group's pick joins the four
        // event teams. The Worlds list needs at least 16 teams here.
        var rank = new List<TeamInfo>(Worlds);
        rank.Sort((l, r) => r.Stat.CompareTo(l.Stat));
        var sec1 = rank.Take(4).ToList().RandomSelect(rand);
        var sec2 = rank.Skip(4).Take(4).ToList().RandomSelect(rand);
        var sec3 = rank.Skip(8).Take(4).ToList().RandomSelect(rand);
        var eventTeams = rank.Skip(12).Take(4).ToList();


        for (int i = 0; i < 4; i++)
        {
            if (rank[i] != sec1)
            {
                winners.Add(rank[i]);
            }
        }

        for (int i = 4; i < 8; i++)
        {
            if (rank[i] != sec2)
            {
                secs.Add(rank[i]);
            }
        }
        for (int i = 8; i < 12; i++)
        {
            if (rank[i] != sec3)
            {
                thds.Add(rank[i]);
            }
        }
        eventTeams.Add(sec3);

        var tourn = this.Config.Worlds.CreateTournament(winners, secs, thds, eventTeams);
        var compo = tourn.CreateCompetition(Time.Season);
        Store.Global.Add(compo);
        Store.Global.Add(new CompetitionChampionStat(compo));
        if (compo.Teams.Contains(team))
        {
            this.AddNews(new WorldsReportNews(this.Time));
        }
        // The schedule is created with 0 as its round argument and is stored without a broadcast.
        var sche = compo.CreateSchedule(rand, 0);
        Store.Global.Add(sche);


    }

    /// <summary>
    /// Setting EventLast to 48 also moves this season's player-count expansion to day 48.
    /// </summary>
    public void HandleEventMatch()
    {
        AddNews(new EventMatchRequestNews(this.Time));
        this.EventLast = 48;
    }

    /// <summary>
    /// Offline only. It needs a HousePicture, a day whose flags are exactly a plain match day, and
    /// a league team outside the playoff phase.
    /// </summary>
    private void HandleLeagueNews()
    {
        if (NetworkHandler.Instance.State.IsInGame())
        {
            return;
        }
        if (this.HousePicture == null)
        {
            return;
        }

        if (this.TodayType != 2)
        {
            return;
        }

        var team = Store.Global.Get<TeamInfo>(this.ID);
        if (team.Participating is not League l || l.Playoff != null)
        {
            return;
        }

        // The played schedules are reversed and the first five taken. If fewer than five exist,
        // nothing happens.
        var schedule = Store.Global.Query<MatchSchedule>(s => s.IsPlaying && s.Date.Season == this.Time.Season && (s.BlueTeam == team || s.RedTeam == team));
        schedule.Reverse();
        schedule = schedule.Take(5).ToList();
        if (schedule.Count < 5)
        {
            return;
        }
        // Only every fifth qualifying day produces news.
        LastNewsTime++;
        Debug.Log(LastNewsTime);
        if (LastNewsTime < 5)
        {
            return;
        }
        LastNewsTime = 0;
        var count = schedule.Count(s => s.Winner.ID == ID);
        Debug.Log(count);

        var today = Store.Global.Get<TodayData>(0);
        // The most-picked champion is counted over this team's picks in the last 15 game stats of
        // the season.
        var stats = Store.Global.Query<GameStat>(s => s.Season == today.Time.Season && (s.BlueTeam == team || s.RedTeam == team)).AsEnumerable().Reverse().Take(15).ToList();
        var pick = new List<PickbanData>();
        foreach (var s in stats)
        {
            foreach (var p in s.BlueTeam == team ? s.BluePick : s.RedPick)
            {
                var data = pick.Find(d => d.Name == p);
                if (data == null)
                {
                    data = new PickbanData { Name = p, Count = 0 };
                    pick.Add(data);
                }
                data.Count++;
            }
        }

        var mostPicked = pick.MaxBy(d => d.Count);

        // Four or five wins out of five give the "good" story. Two or fewer give the "bad" one,
        // provided team 0 did not win the first taken match. Three wins give nothing.
        if (count >= 4)
        {
            AddNews(new LeagueNews(Time, "good", new Dictionary<string, string>() {
                {"name",  this.CoachName},
                {"team",  team.Name},
            }, new Dictionary<string, string>() {
                {"name",  this.CoachName},
                {"team",  team.Name},
                {"match", $"{schedule.Count}"},
                {"win",   $"{count}"},
                {"lose",   $"{schedule.Count - count}"},
                {"champion",  "champion." + mostPicked.Name.ToEnLower()},
            }, this.HousePicture));
        }
        if (count <= 2 && schedule[0].Winner.ID != 0)
        {
            AddNews(new LeagueNews(Time, "bad", new Dictionary<string, string>() {
                {"name",  this.CoachName},
                {"team",  team.Name},
            }, new Dictionary<string, string>() {
                {"name",  this.CoachName},
                {"team",  team.Name},
                {"match", $"{schedule.Count}"},
                {"win",   $"{count}"},
                {"lose",   $"{schedule.Count - count}"},
                {"champion",  "champion." + mostPicked.Name.ToEnLower()},
            }, this.HousePicture));
        }


    }

    /// <summary>
    /// Offline only. Each flag is cleared whenever the streak is not exactly at its trigger value.
    /// At exactly 4 wins or 3 losses, there is a 50% daily chance of one interview until the streak
    /// moves.
    /// </summary>
    private void HandleInterview()
    {
        if (NetworkHandler.Instance.State.IsInGame())
        {
            return;
        }
        if (this.NowSeasonStat.NowWinStreak != 4)
        {
            DoneWinInterview = false;
        }
        if(this.NowSeasonStat.NowLoseStreak != 3)
        {
            DoneLoseInterview = false;
        }
        if (this.NowSeasonStat.NowWinStreak == 4 && !DoneWinInterview && UnityEngine.Random.Range(0f, 1f) <= 0.5f)
        {
            AddInterview("win_streak", new List<int>() { 1, 3, 2, 4 }, null);
            DoneWinInterview = true;
        }
        if (this.NowSeasonStat.NowLoseStreak == 3 && !DoneLoseInterview && UnityEngine.Random.Range(0f, 1f) <= 0.5f)
        {
            AddInterview("lose_streak", new List<int>() { 2, 3, 1, 4 }, null);
            DoneLoseInterview = true;
        }
    }

    /// <summary>
    /// Runs the season-end steps in order. Promotion has to run before Season++, because
    /// PromoteDemote looks up competitions by the current season, and ClearCommonData removes only
    /// schedules and game stats.
    /// </summary>
    private static void ToNextSeason(IRandomInterface rand)
    {
        foreach (var athlete in Store.Global.GetAll<Athlete>())
        {
            athlete.ProcessSeason();
        }

        foreach (var team in Store.Global.GetAll<TeamInfo>())
        {
            team.ProcessSeason(rand);
        }

        ClearCommonData();
        foreach (var today in Store.Global.GetAll<TodayData>())
        {
            today.ClearPersonalData();
        }
        // 3. 등강격 처리
        PromoteDemote();

        // 4. 시즌/날짜 넘김
        Store.Global.Get<TodayData>(0).Time.Season++;
        Store.Global.Get<TodayData>(0).Time.Day = 1;
        NetworkHandler.Instance.BroadcastToClient(new SyncDayPacket()
        {
            Time = Store.Global.Get<TodayData>(0).Time,
        });
        foreach (var today in Store.Global.GetAll<TodayData>())
        {
            today.PreSeasonStat = today.NowSeasonStat;
            today.NowSeasonStat = new TFM.ConditionStat();
        }

        // The new calendar is built on record 0. The other records share its Days array and Time
        // object, so they follow along.
        Store.Global.Get<TodayData>(0).StartSeason(rand);
        ProcessDay(rand);
    }

    /// <summary>
    /// Removes every match schedule and game stat. Competitions and leagues are kept.
    /// </summary>
    private static void ClearCommonData()
    {
        Store.Global.Clear<MatchSchedule>();
        Store.Global.Clear<GameStat>();
    }

    /// <summary>
    /// Ends all sponsor contracts and keeps only patch news in the history. The unread queue is
    /// left unchanged.
    /// </summary>
    private void ClearPersonalData()
    {
        this.Sponsers.Clear();
        this.NewsAll = this.NewsAll.Where(news => news is PatchNews).ToList();
    }
}
