/*
 * Models one athlete and runs their daily simulation, plus the trait classes attached to them.
 * ProcessDay is the daily entry point and calls its steps in a fixed order: age, stat snapshot,
 * condition roll, training, then events. Each step changes local fields and then broadcasts a sync
 * packet to clients. The training-point editors work the other way: on a client they change the
 * local dictionary and send the change to the server. Team buffs are read from Store.Global's
 * TodayData for the athlete's team, while champion buffs are read from team 0 only. Traits are
 * AthleteProperty subclasses, built by name through reflection, that override neutral virtual
 * hooks.
 */
using New;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Athlete : Savable
{
    public string Name;
    [Reference]
    public TeamInfo Team;
    /// <summary>
    /// Private, and read outside only through GetRawStat. ResetStat replaces it without sorting or
    /// broadcasting.
    /// </summary>
    AthleteStat Stat;
    public int Salary;
    public int Fan;
    public int Condition;
    public AthleteLooks Look;
    public int Potential;
    public int Age;
    /// <summary>
    /// Day of the season on which Age increases. ProcessAge treats values below 1 as 1.
    /// </summary>
    public int Birthday = 1;
    public int PlayingSeason;
    public int Order;
    /// <summary>
    /// Traits of the athlete. AddCondition and ProcessCondition check for the Positive and Negative
    /// traits with HasProperty.
    /// </summary>
    public List<AthleteProperty> Properties = new List<AthleteProperty>();
    /// <summary>
    /// MarkStatHistory appends one snapshot per day for user-controlled teams only. GetTraining
    /// measures growth against entry 0.
    /// </summary>
    public List<StatPoint> StatHistory = new List<StatPoint>();
    /// <summary>
    /// Walks the current champions in raw list order and returns the first whose experience in the
    /// latest snapshot is 0. It returns null when there is no history or when no champion matches.
    /// </summary>
    public string TrainingNewChamp
    {
        get
        {
            if (StatHistory.Count == 0)
                return null;
            List<ChampionExp> exps = GetRawExps();
            AthleteStat last = StatHistory[StatHistory.Count - 1].Stat;
            int index = exps.FindIndex((e) => last.GetExp(e.Name) == 0);
            if (index == -1)
            {
                return null;
            }
            return exps[index].Name;
        }
    }
    public PlayerResult Result;
    public AthleteBelong Belong;
    /// <summary>
    /// Training points for the day, keyed by "Attack", "Defence", "New" or a champion name.
    /// MinusPoint removes a key when its count reaches zero, and RemainPoint subtracts the sum of
    /// all values from the facility limit.
    /// </summary>
    public Dictionary<string, int> Training = new Dictionary<string, int>();
    public ChampionCategory Category;
    /// <summary>
    /// Each offset is drawn with rand.Range(-3, 3) in the constructor.
    /// </summary>
    public StatAdjust LimitAdjust;
    /// <summary>
    /// Name of the champion last unlocked through "New" training. ChangeChampionExp clears it when
    /// that champion is replaced.
    /// </summary>
    public string NewChamp;
    public int Entertainer;
    public int InterviewType;
    /// <summary>
    /// Preferred category for the next "New" unlock. Total means no filter.
    /// </summary>
    public ChampionCategory NewChampCategory;
    /// <summary>
    /// ProcessEvent turns this flag and PlaySpecialTraining into streak counters, then clears both
    /// flags, so they must be set again each day to extend a streak.
    /// </summary>
    public bool PlayStreaming;
    public int StreamingStreak;
    public bool PlaySpecialTraining;
    public int SpecialTrainingStreak;
    /// <summary>
    /// Incremented by RejectRequest. ProcessEvent acts on it once it reaches 10, then resets it to
    /// 0.
    /// </summary>
    int RequestRejected;

    public float SalaryCoef
    {
        get
        {
            // Potential is used as an index into BaseGet, so it must be a valid index. A negative
            // growth value for the current Age gives a coefficient below 1, so the salary shrinks.
            if (Store.Global.Config.Growth.BaseGet[Potential].Get(Age) < 0)
            {
                return 0.98f;
            }
            switch (Potential)
            {
                case 3:
                    return 1.6f;
                default:
                    return 1.2f;
            }
        }
    }
    public int NextSalary
    {
        get
        {
            // Floors the raised salary first, then takes off ContractCost percent with integer
            // division. For example, Salary 1000 with coefficient 1.2 gives 1200, and with
            // ContractCost 10 this becomes 1200 * 90 / 100 = 1080. The facility is read from the
            // local player's TodayData, not from the athlete's team.
            return Mathf.FloorToInt(Salary * SalaryCoef) * (100 - Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.ContractCost) / 100;
        }
    }
    public int BestExp
    {
        get
        {
            // Takes the highest buffed value over the raw champion names. Enumerable.Max throws on
            // an empty sequence, so at least one champion is required.
            return GetRawExps().Max((e) => GetExp(e.Name));
        }
    }

    public Athlete(bool createName, AthleteStat stat, IRandomInterface rand)
    {
        if (createName)
        {
            Name = Store.Global.Get<TodayData>(0).PublishName();
        }
        Stat = stat;
        // Sorts the experience list once here so that code relying on list order starts from a
        // sorted state.
        Stat.SortExp();
        LimitAdjust = new StatAdjust()
        {
            Attack = rand.Range(-3, 3),
            Defence = rand.Range(-3, 3),
            Exps = new int[] {
                rand.Range(-3, 3),
                rand.Range(-3, 3),
                rand.Range(-3, 3),
                rand.Range(-3, 3),
            },
        };
        // When no TodayData exists yet, Birthday keeps its default of 1.
        TodayData td = Store.Global.Get<TodayData>(0);
        if (td != null)
        {
            Birthday = td.Time.Day;
        }
        Entertainer = rand.Range(1, 100);
    }

    //Init()에서는 다른 멤버데이터를 건드려도 된다
    public override void Init(Config config, Store store)
    {
        // Keeps at most four champions by dropping entries from the end. A value of 0 in
        // Entertainer or InterviewType is treated as unset, and those values are filled from
        // store.Rand.
        while (Stat.Exp.Count > 4)
        {
            Stat.Exp.RemoveAt(Stat.Exp.Count - 1);
        }
        if (Entertainer == 0)
        {
            Entertainer = store.Rand.Range(1, 100);
        }
        if (InterviewType == 0)
        {
            InterviewType = store.Rand.Range(1, 3);
        }
    }

    public void MarkStatHistory()
    {
        // AI teams and athletes without a team keep no history.
        if (Team == null || !Team.UseKey)
        {
            return;
        }
        SeasonTime time = Store.Global.Get<TodayData>(0).Time;
        StatPoint history = new StatPoint()
        {
            Season = time.Season,
            Day = time.Day,
            Stat = (AthleteStat)Stat.Clone(),
        };
        StatHistory.Add(history);
        NetworkHandler.Instance.BroadcastToClient(new SyncStatHistoryPacket()
        {
            ID = ID,
            History = history,
        });
    }

    /// <summary>
    /// Like SkillSpeed, Vamp, Attack and Defence, this reads the buff from the athlete's own team's
    /// TodayData, and only when the team uses a key; otherwise the buff is 0.
    /// </summary>
    public int AttackSpeed
    {
        get
        {
            int attackSpeed = 0;
            if (Team?.UseKey ?? false)
            {
                attackSpeed = Store.Global.Get<TodayData>(Team.ID).Buffs.GetAttackSpeedBuff();
            }
            return attackSpeed;
        }
    }
    public int SkillSpeed
    {
        get
        {
            int skillSpeed = 0;
            if (Team?.UseKey ?? false)
            {
                skillSpeed = Store.Global.Get<TodayData>(Team.ID).Buffs.GetSkillSpeedBuff();
            }
            return skillSpeed;
        }
    }
    public int Vamp
    {
        get
        {
            int vamp = 0;
            if (Team?.UseKey ?? false)
            {
                vamp = Store.Global.Get<TodayData>(Team.ID).Buffs.GetVampBuff();
            }
            return vamp;
        }
    }
    public int Attack
    {
        get
        {
            int attackBuff = 0;
            if (Team?.UseKey ?? false)
            {
                attackBuff = Store.Global.Get<TodayData>(Team.ID).Buffs.GetAttackBuff();
            }
            return Stat.Attack.Stat + attackBuff;
        }
    }
    public int Defence
    {
        get
        {
            int defenceBuff = 0;
            if (Team?.UseKey ?? false)
            {
                defenceBuff = Store.Global.Get<TodayData>(Team.ID).Buffs.GetDefenceBuff();
            }
            return Stat.Defence.Stat + defenceBuff;
        }
    }
    public int StatSum
    {
        get
        {
            // Sums each champion's value through GetExp, so a team-0 buff is added exactly once
            // per champion.
            return Attack + Defence + GetExps().Aggregate(0, (l, r) => l + GetExp(r.Name));
        }
    }

    public AthleteStat GetRawStat()
    {
        return Stat;
    }

    /// <summary>
    /// Always reads team 0's buffs. The result is the buff for the champion name plus the buff for
    /// its category. A name missing from the config adds no category buff.
    /// </summary>
    public int GetBuff(string name)
    {
        List<ItemOptionConfig> buff = Store.Global.Get<TodayData>(0).Buffs;
        Config config = Store.Global.Config;
        int baseBuff = buff.GetChampBuff(name);
        ChampionInfo champ = config.GetEntityInfo<ChampionInfo>(name);
        int champBuff = champ == null ? 0 : buff.GetChampBuff(champ.Category);
        return baseBuff + champBuff;
    }

    /// <summary>
    /// Buffs apply only when the team ID is 0. For example, a base of 40 with a name buff of 3 and
    /// a category buff of 2 returns 45.
    /// </summary>
    public int GetExp(string name)
    {
        int baseExp = Stat.GetExp(name);
        if (Team == null || Team.ID != 0)
            return baseExp;
        return baseExp + GetBuff(name);
    }

    public int GetExp(int id)
    {
        // An unknown champion id returns 0 instead of throwing.
        ChampionInfo info = Store.Global.Config.Game.GetChampion(id);
        if (info == null)
        {
            return 0;
        }
        return GetExp(info.Name);
    }

    /// <summary>
    /// For team 0, rebuilds every entry from its champion value plus both buffs, then sorts by Exp
    /// in descending order. Other teams get the raw copy unchanged.
    /// </summary>
    public List<ChampionExp> GetExps()
    {
        if (Team == null || Team.ID != 0)
            return GetRawExps();
        List<ItemOptionConfig> buffs = Store.Global.Get<TodayData>(0).Buffs;
        Config config = Store.Global.Config;
        List<ChampionExp> ret = Stat.Exp.Select((e) =>
        {
            int baseBuff = buffs.GetChampBuff(e.Name);
            int champBuff = buffs.GetChampBuff(config.GetEntityInfo<ChampionInfo>(e.Name).Category);
            return new ChampionExp(e.Name, ExpValue.ByChampValue(e.Value.Champ + baseBuff + champBuff));
        }).ToList();
        ret.Sort((l, r) => r.Value.Exp.CompareTo(l.Value.Exp));
        return ret;
    }

    public List<ChampionExp> GetRawExps()
    {
        // A new list, so adding, removing or sorting entries in it leaves Stat.Exp unchanged.
        return new List<ChampionExp>(Stat.Exp);
    }

    public bool HasProperty<T>() where T : AthleteProperty
    {
        // The `is` test also matches subclasses of T.
        return Properties.Find((p) => p is T) != null;
    }

    public void AddCondition(int delta)
    {
        // Clamps to -50..50 before applying the trait bounds. For example, Condition 5 with delta
        // -100 goes to -50, and a Positive trait then lifts it to -10.
        Condition = Mathf.Clamp(Condition + delta, -50, 50);
        if (HasProperty<AthletePositiveProperty>())
        //positive ^ negative 이다. 둘 다 가질 수 없으므로 if를 나눠서 처리해도 문제없다.
        {
            Condition = Mathf.Clamp(Condition, -10, 50);
        }
        if (HasProperty<AthleteNegativeProperty>())
        {
            Condition = Mathf.Clamp(Condition, -50, 9);
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncConditionPacket()
        {
            ID = ID,
            Condition = Condition,
        });
    }

    void TrainingAI(IRandomInterface rand, Config config)
    {
        // Only AI teams reach this method, and only while they have fewer than four champions.
        if (Stat.Exp.Count < 4)
        {
            // Unlocks on a 5% roll, or always while the team takes part in a competition of level
            // 2 or higher. When Participating is null, the ?. yields null and the comparison is
            // false.
            if (rand.Range(0f, 1f) < 0.05f || Team.Participating?.Info.Level >= 2)
            {
                TodayData td = Store.Global.Get<TodayData>(0);
                // Chooses among the current patch's champions that the athlete does not have yet.
                string newChamp = config.Game.GetChampionsByPatch(td.Patch).Where((c) => Stat.Exp.FindIndex((e) => e.Name == c.Name) == -1).ToList().RandomSelect(rand).Name;
                // The new champion starts at 60 to 80 percent of the weakest value. For example,
                // minExp 50 gives low 30 and high 40, so Range(30, 41). Max(1, …) raises a result
                // of 0, such as from minExp 1, to 1. Min throws if Stat.Exp is empty.
                int minExp = Stat.Exp.Min((e) => e.Value.Champ);
                int low = Mathf.Max(1, minExp * 6 / 10);
                int high = Mathf.Max(1, minExp * 8 / 10);
                int newExp = rand.Range(low, high + 1);
                Stat.Exp.Add(new ChampionExp(newChamp, ExpValue.ByChampValue(newExp)));
            }
        }
    }

    public void AddAttackExp(int exp)
    {
        Stat.Attack.AddExp(exp);
    }

    public void AddDefenceExp(int exp)
    {
        Stat.Defence.AddExp(exp);
    }

    public void AddEventExp(IRandomInterface rand, int mul)
    {
        Config config = Store.Global.Config;
        // Rolls a single amount, multiplies it by mul, and applies that same amount to attack,
        // defence and every champion.
        int exp = config.Growth.GetTrainingExp(rand, Age, Potential, config.SpecialTraining.Get) * mul;
        AddAttackExp(exp);
        AddDefenceExp(exp);
        // Names are copied into a list first, so the loop does not enumerate Stat.Exp while
        // champion experience is being added.
        foreach (var champ in Stat.Exp.Select((e) => e.Name).ToList())
        {
            AddChampionExp(champ, exp);
        }
    }

    public void AddChampionExp(string champ, int exp)
    {
        Stat.AddChampionExp(champ, exp);
    }

    void ProcessTraining(IRandomInterface rand)
    {
        Config config = Store.Global.Config;
        if (Team == null)
        {
            return;
        }
        // Because null teams returned above, any team reaching this point without a key is
        // AI-controlled.
        if (Team != null && !Team.UseKey)
        {
            TrainingAI(rand, config);
            return;
        }
        string newChampDist = null;
        GrowthConfig growth = config.Growth;
        foreach (var pair in Training)
        {
            if (pair.Key == "Attack")
            {
                AddAttackExp(growth.GetTrainingExp(rand, Age, Potential ,pair.Value));
            }
            else if(pair.Key == "Defence")
            {
                AddDefenceExp(growth.GetTrainingExp(rand, Age, Potential, pair.Value));
            }
            else if (pair.Key == "New")
            {
                // "New" points build up across days in NewChampExp. For example, 2 points per day
                // reach 4 on the second day, which unlocks a champion at value 1 and resets the
                // counter to 0.
                Stat.NewChampExp += pair.Value;
                if (Stat.NewChampExp >= 4)
                {
                    TodayData td = Store.Global.Get<TodayData>(0);
                    var copy = config.Game.GetChampionsByPatch(td.Patch).Where((c) => Stat.Exp.FindIndex((e) => e.Name == c.Name) == -1).ToList();
                    // When no unowned champion matches the preferred category, the filter is
                    // dropped and any unowned champion can be chosen.
                    if (NewChampCategory != ChampionCategory.Total)
                    {
                        var f = copy.Where((c) => c.Category == NewChampCategory).ToList();
                        if (f.Count != 0)
                            copy = f;
                    }
                    string newChamp = copy.RandomSelect(rand).Name;
                    Stat.Exp.Add(new ChampionExp(newChamp, ExpValue.ByChampValue(1)));
                    Stat.NewChampExp = 0;
                    newChampDist = newChamp;
                    if (Team != null && Team.UseKey)
                    {
                        NewChamp = newChamp;
                        NetworkHandler.Instance.BroadcastToClient<SyncAthleteNewChampPacket>(
                            new SyncAthleteNewChampPacket()
                            {
                                ID = ID,
                                NewChamp = NewChamp,
                            });
                    }
                }
            }
            else
            {
                AddChampionExp(pair.Key,growth.GetTrainingExp(rand, Age, Potential, pair.Value));
            }
        }
        // Moves the "New" allocation onto the champion just unlocked, so those points train it
        // from the next day. This is done after the loop because changing a Dictionary during
        // foreach throws.
        if (newChampDist != null)
        {
            int value = Training["New"];
            Training.Remove("New");
            Training.Add(newChampDist, value);
        }
        // Base growth is added every day regardless of point allocation. Attack, defence and each
        // champion get their own roll.
        Stat.Attack.AddExp(growth.GetBaseExp(rand, Age, Potential));
        Stat.Defence.AddExp(growth.GetBaseExp(rand, Age, Potential));
        foreach (var champ in Stat.Exp.Select((e) => e.Name).ToList())
        {
            Stat.AddChampionExp(champ, growth.GetBaseExp(rand, Age, Potential));
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncAthleteStatPacket()
        {
            ID = ID,
            Stat = (AthleteStat)Stat.Clone(),
        });
        NetworkHandler.Instance.BroadcastToClient(new SyncAthleteTrainingPacket()
        {
            ID = ID,
            Training = new Dictionary<string, int>(Training),
        });
    }

    public void ProcessDay(IRandomInterface rand)
    {
        // The snapshot is taken before condition and training, so it records the stats as they
        // stood at the start of the day. Events run last and can take back the day's training
        // gains.
        ProcessAge();
        MarkStatHistory();
        ProcessCondition(rand);
        ProcessTraining(rand);
        ProcessEvent(rand);
    }

    void ProcessAge()
    {
        // Age rises once, on the day that equals the birthday, but the current age is broadcast
        // every day.
        int birthday = Mathf.Max(1, Birthday);
        if (Store.Global.Get<TodayData>(0).Time.Day == birthday)
        {
            Age += 1;
        }
        NetworkHandler.Instance.BroadcastToClient<SyncAthleteAgePacket>(new SyncAthleteAgePacket()
        {
            ID = ID,
            Age = Age,
        });
    }

    /// <summary>
    /// Replaces champion pre with after at the given value and moves pre's training points to
    /// after. Dictionary.Add throws if after already has points. No stat sync is broadcast here.
    /// </summary>
    public void ChangeChampionExp(string pre, string after, int value)
    {
        if (NewChamp == pre)
        {
            NewChamp = null;
            NetworkHandler.Instance.BroadcastToClient<SyncAthleteNewChampPacket>(
                new SyncAthleteNewChampPacket()
                {
                    ID = ID,
                    NewChamp = null,
                });
        }
        Stat.RemoveChampionExp(pre);
        Stat.AddChampionExp(after, ExpValue.ByChampValue(value).Exp);
        if (Training.ContainsKey(pre))
        {
            int point = Training[pre];
            Training.Remove(pre);
            Training.Add(after, point);
        }
    }

    void ProcessEvent(IRandomInterface rand)
    {
        if (Team == null || !Team.UseKey)
        {
            return;
        }
        // A streak counts consecutive processed days with the flag set. Any day without the flag
        // resets it to 0.
        if (PlaySpecialTraining)
        {
            ++SpecialTrainingStreak;
        }
        else
        {
            SpecialTrainingStreak = 0;
        }
        if (PlayStreaming)
        {
            ++StreamingStreak;
        }
        else
        {
            StreamingStreak = 0;
        }
        PlaySpecialTraining = false;
        PlayStreaming = false;
        TodayData td = Store.Global.Get<TodayData>(Team.ID);
        if (Entertainer <= 20)
        {
            // Applies only when Entertainer is 20 or less. The chance grows with the streak: 0.5
            // at 1, 0.75 at 2, 0.875 at 3.
            float p = 1 - Mathf.Pow(0.5f, StreamingStreak);
            if (rand.Range(0f, 1f) <= p)
            {
                // -100 drives Condition to its lower clamp and removes 100 experience from both
                // attack and defence.
                AddCondition(-100);
                AddAttackExp(-100);
                AddDefenceExp(-100);
                NetworkHandler.Instance.BroadcastToClient(new SyncAthleteStatPacket()
                {
                    ID = ID,
                    Stat = (AthleteStat)Stat.Clone(),
                });
                td.AddNews("event.streaming_bad", new Dictionary<string, string>()
                {
                    { "athlete", Name }
                }, new Dictionary<string, string>()
                {
                    { "athlete", Name }
                });
            }
        }
        // From the fifth consecutive special-training day, each day has a 20% chance of the bad
        // event.
        if (SpecialTrainingStreak >= 5 && rand.Range(0f, 1f) <= 0.2f)
        {
            AddCondition(-100);
            td.AddNews("event.special_bad", new Dictionary<string, string>()
            {
                {"athlete",Name }
            }, new Dictionary<string, string>()
            {
                {"athlete",Name }
            });
        }
        if (RequestRejected >= 10)
        {
            td.AddNews("event.request_rejected", new Dictionary<string, string>()
            {
                {"athlete",Name}
            }, new Dictionary<string, string>()
            {
                {"athlete",Name},
                {"coach",td.CoachName},
            });
            RequestRejected = 0;
            AddCondition(-100);
        }
    }

    void ProcessCondition(IRandomInterface rand)
    {
        float rng = rand.Range(0f, 1f);
        // Moves Condition between five bands: 30 and above, 10..29, -10..9, -30..-11, and below
        // -30. For example, Condition 15 stays in 10..29 when rng is 0.7 to 0.9, rises to 30..50
        // at 0.9 and above, and drops to -10..9 below 0.7.
        if (Condition >= 30)
        {
            if (rng >= 0.2f)
            {
                Condition = rand.Range(10, 29);
            }
            else
            {
                Condition = rand.Range(30, 50);
            }
        }
        else if(Condition >= 10)
        {
            if (rng >= 0.9f)
            {
                Condition = rand.Range(30, 50);
            }
            else if (rng >= 0.7f)
            {
                Condition = rand.Range(10, 29);
            }
            else
            {
                Condition = rand.Range(-10, 9);
            }
        }
        else if(Condition >= -10)
        {
            // The middle band splits three ways: 0.7 and above moves up, 0.4 to 0.7 moves down to
            // -30..-11, and the rest stays at -10..9.
            if (rng >= 0.7f)
            {
                Condition = rand.Range(10, 29);
            }
            else if (rng >= 0.4f)
            {
                Condition = rand.Range(-30, -11);
            }
            else
            {
                Condition = rand.Range(-10, 9);
            }
        }
        else if(Condition >= -30)
        {
            if (rng >= 0.9f)
            {
                Condition = rand.Range(-50, -31);
            }
            else if (rng >= 0.7f)
            {
                Condition = rand.Range(-30, -11);
            }
            else
            {
                Condition = rand.Range(-10, 9);
            }
        }
        else
        {
            // The lowest band recovers to -30..-11 unless rng is under 0.1.
            if (rng >= 0.1f)
            {
                Condition = rand.Range(-30, -11);
            }
            else
            {
                Condition = rand.Range(-50, -31);
            }
        }
        // Trait bounds are applied after the roll, so a Positive athlete never ends the day below
        // -10 and a Negative one never above 9.
        if (HasProperty<AthletePositiveProperty>())
        //positive ^ negative 이다. 둘 다 가질 수 없으므로 if를 나눠서 처리해도 문제없다.
        {
            Condition = Mathf.Clamp(Condition, -10, 50);
        }
        if (HasProperty<AthleteNegativeProperty>())
        {
            Condition = Mathf.Clamp(Condition, -50, 9);
        }
        NetworkHandler.Instance.BroadcastToClient<SyncConditionPacket>(new SyncConditionPacket()
        {
            ID = ID,
            Condition = Condition,
        });
    }

    public void ProcessSeason()
    {
        ++PlayingSeason;
        NetworkHandler.Instance.BroadcastToClient<SyncPlayingSeasonPacket>(new SyncPlayingSeasonPacket()
        {
            ID = ID,
            Season = PlayingSeason,
        });
    }

    public int TrainingPoint(string data)
    {
        if (Training.ContainsKey(data))
        {
            return Training[data];
        }
        return 0;
    }

    public int RemainPoint
    {
        get
        {
            // Returns 0 for athletes without a team and for AI athletes, which also makes
            // PlusPoint refuse them.
            if (Team == null || !Team.UseKey)
            {
                return 0;
            }
            // For example, a limit of 10 with Attack 3 and Defence 2 allocated leaves 5.
            int limit = Store.Global.Get<TodayData>(Team.ID).Facility.TrainingLimit;
            foreach (var point in Training)
            {
                limit -= point.Value;
            }
            return limit;
        }
    }

    public void ResetPoint()
    {
        Training.Clear();
        // A client clears its copy and asks the server to do the same without broadcasting. The
        // server broadcasts the full dictionary. PlusPoint and MinusPoint follow the same split.
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer<ResetTrainingPointPacket>(
                new ResetTrainingPointPacket()
                {
                    ID = ID,
                });
            return;
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncAthleteTrainingPacket()
        {
            ID = ID,
            Training = new Dictionary<string, int>(Training),
        });
    }

    public void SetNewChampCategory(ChampionCategory category)
    {
        if (Team == null )
        {
            return;
        }
        // The category is stored before the TodayData check, so when that data is missing it is
        // kept without validation.
        NewChampCategory = category;
        if (Store.Global.Get<TodayData>(Team.ID) == null)
        {
            return;
        }
        // Counts patch champions that fit the category and are not owned yet. Total accepts every
        // category.
        if (Store.Global.Config.Game.GetChampionsByPatch(Store.Global.Get<TodayData>(0).Patch).Where(
            (c) => 
            (NewChampCategory == ChampionCategory.Total || c.Category == NewChampCategory ) 
            && (GetRawExps().All((has)=> has.Name != c.Name))
        ).Count() == 0)
        {
            //해당 포지션의 모든 챔피언을 성장시켰을 때는 포지션 조건 해제
            NewChampCategory = ChampionCategory.Total;
        }
        // Only clients send the category to the server; the server sends no sync from here.
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer<SetNewChampCategoryPacket>(new SetNewChampCategoryPacket()
            {
                ID = ID,
                Category = NewChampCategory,
            });
        }
    }

    public void ChangeBelong(AthleteBelong belong)
    {
        Belong = belong;
        NetworkHandler.Instance.BroadcastToClient(new SyncAthleteBelongPacket()
        {
            ID = ID,
            Belong = Belong,
        }, true);
    }

    public void PlusPoint(string data)
    {
        // Refuses when no points remain, which covers AI athletes and athletes without a team.
        if (RemainPoint == 0)
        {
            return;
        }
        if (!Training.ContainsKey(data))
        {
            Training.Add(data, 0);
        }
        ++Training[data];
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer<ChangeTrainingPointPacket>(new ChangeTrainingPointPacket()
            {
                ID = ID,
                Data = data,
                IsPlus = true,
            });
            return;
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncAthleteTrainingPacket()
        {
            ID = ID,
            Training = new Dictionary<string, int>(Training),
        });
    }

    public void MinusPoint(string data)
    {
        if (!Training.ContainsKey(data))
        {
            return;
        }
        --Training[data];
        // Keys whose count reaches zero are removed, so Training only holds positive counts and
        // TrainingPoint returns 0 for them.
        if (Training[data] == 0)
        {
            Training.Remove(data);
        }
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
        {
            NetworkHandler.Instance.SendToServer<ChangeTrainingPointPacket>(new ChangeTrainingPointPacket()
            {
                ID = ID,
                Data = data,
                IsPlus = false,
            });
            return;
        }
        NetworkHandler.Instance.BroadcastToClient(new SyncAthleteTrainingPacket()
        {
            ID = ID,
            Training = new Dictionary<string, int>(Training),
        });
    }

    public int GetTraining(string type)
    {
        if (type == "Attack")
        {
            // Growth since the first snapshot. StatHistory must hold at least one entry, or
            // indexing 0 throws.
            return Stat.Attack.Stat - StatHistory[0].Stat.Attack.Stat;
        }
        if (type == "Defence")
        {
            return Stat.Defence.Stat - StatHistory[0].Stat.Defence.Stat;
        }
        return Stat.GetExp(type) - StatHistory[0].Stat.GetExp(type);
    }

    public void AddAttack(int delta = 1)
    {
        //GM Call
        Stat.Attack.AddStat(delta);
    }

    public void AddDefence(int delta = 1)
    {
        //GM Call
        Stat.Defence.AddStat(delta);
    }

    public void AddExp(string champ, int delta = 1)
    {
        //GM Call
        Stat.SortExp();
        int order = Stat.Exp.FindIndex((c) => c.Name == champ);
        if (order == -1)
        {
            return;
        }
        AddExp(order, delta);
    }

    public void AddExp(int order, int delta = 1)
    {
        // An order beyond the list is ignored.
        if (Stat.Exp.Count <= order)
        {
            //GM Call
            return;
        }
        Stat.SortExp();
        Stat.AddChampionValue(order, delta);
    }

    public void AddFans(bool isWin)
    {
        // Requires Team.Participating to be set.
        CompetitionConfig config = Store.Global.Config.GetCompetitionConfigByLevel(Team.Participating.Info.Level);
        // Gain is the per-set base times the square root of Entertainer times a random 0.9 to 1.1.
        // For example, base 10 with Entertainer 25 and factor 1.0 gives 50. It uses
        // UnityEngine.Random, not the passed IRandomInterface.
        float inc = (isWin ? config.FanIncSetWin : config.FanIncSetLose) * Mathf.Sqrt(Entertainer) * UnityEngine.Random.Range(0.9f, 1.1f);
        Fan += Mathf.RoundToInt(inc);
        NetworkHandler.Instance.BroadcastToClient(new SyncAthleteFanPacket()
        {
            ID = ID,
            Fan = Fan
        });
    }

    public void ResetStat(AthleteStat stat)
    {
        Stat = stat;
    }

    public void RejectRequest()
    {
        ++RequestRejected;
    }
}

/// <summary>
/// A context bundle passed to every AthleteProperty hook. Condition starts at 20 when not set.
/// </summary>
public class PropertyCheckData
{
    public bool IsInGame = false;
    public bool IsLastSet = false;
    public bool IsChange = false;
    public int NeedWin = 0;
    public int Hp;
    public int MaxHp;
    public int Kill;
    public int BlueScore;
    public int RedScore;
    public TeamType Team;
    public int Frame;
    public int Champ;
    public int Condition = 20;
};

/// <summary>
/// Base trait. Every hook defaults to a neutral result: ID -1, not in-game, not applied, zero
/// modifiers, and an empty StatBuff. Subclasses override only what they change.
/// </summary>
[System.Serializable]
public class AthleteProperty
{
    public virtual int ID { get { return -1; } }
    public string Name
    {
        get;
        private set;
    }
    public virtual bool InGameProperty { get { return false; } }

    public virtual bool IsApplyed(PropertyCheckData data)
    {
        return false;
    }

    public virtual int GetAttack(PropertyCheckData data)
    {
        return 0;
    }

    public virtual int GetDefence(PropertyCheckData data)
    {
        return 0;
    }

    public virtual int GetConditionEffect(PropertyCheckData data)
    {
        return 0;
    }

    public virtual StatBuff GetBuff(PropertyCheckData data)
    {
        return new StatBuff();
    }

    /// <summary>
    /// Converts a snake_case name to PascalCase and creates the class "Athlete{X}Property" by
    /// reflection. For example, "target_min_hp" becomes AthleteTargetMinHpProperty. The name must
    /// map to such a type in the searched assemblies, or Type.GetType returns null and creation
    /// throws. Name keeps the original string.
    /// </summary>
    public static AthleteProperty Create(string name)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(name[0].ToEnUpper());
        for (int i = 1; i < name.Length; ++i)
        {
            if (name[i] == '_')
            {
                // Skips the underscore and uppercases the character after it, so the name must not
                // end with '_'.
                ++i;
                sb.Append(name[i].ToEnUpper());
            }
            else
            {
                sb.Append(name[i]);
            }
        }
        AthleteProperty ret = Activator.CreateInstance(Type.GetType(string.Format("Athlete{0}Property", sb))) as AthleteProperty;
        ret.Name = name;
        return ret;
    }
}

[System.Serializable]
public class AthleteNullProperty : AthleteProperty
{
    public override int ID
    {
        get { return 0; }
    }
}

/// <summary>
/// Targeting traits provide the breaker that chooses enemy targets. The base version uses Nearest,
/// and subclasses change only the policy while inheriting InGameProperty true.
/// </summary>
[System.Serializable]
public class AthleteTargetProperty : AthleteProperty
{
    public override int ID
    {
        get { return 1; }
    }
    public override bool InGameProperty { get { return true; } }

    public virtual ActionTargetBreaker CreateEnemyBreaker(IRandomInterface rnd)
    {
        return new ActionTargetBreaker(ActionTargetPolicy.Nearest, rnd);
    }
}

[System.Serializable]
public class AthleteTargetMinHpProperty : AthleteTargetProperty
{
    public override int ID
    {
        get { return 2; }
    }

    public override ActionTargetBreaker CreateEnemyBreaker(IRandomInterface rnd)
    {
        return new ActionTargetBreaker(ActionTargetPolicy.MinHP, rnd);
    }
}

[System.Serializable]
public class AthleteChickenProperty : AthleteTargetProperty
{
    public override int ID
    {
        get { return 3; }
    }

    /// <summary>
    /// Returns a dedicated breaker type instead of a policy value.
    /// </summary>
    public override ActionTargetBreaker CreateEnemyBreaker(IRandomInterface rnd)
    {
        return new ActionTargetChickenBreaker(rnd);
    }
}

/// <summary>
/// The speed, wind, spear and cast traits return a constant StatBuff and ignore the check data.
/// </summary>
[System.Serializable]
public class AthleteFastManProperty : AthleteProperty
{
    public override int ID
    {
        get { return 4; }
    }

    public override StatBuff GetBuff(PropertyCheckData data)
    {
        return new StatBuff { MoveSpeed = 1 };
    }
}

[System.Serializable]
public class AthleteWindProperty : AthleteProperty
{
    public override int ID
    {
        get { return 5; }
    }

    public override StatBuff GetBuff(PropertyCheckData data)
    {
        return new StatBuff { AttackSpeed = 10 };
    }
}

/// <summary>
/// Only flags itself as an in-game trait; it overrides no stat hook.
/// </summary>
[System.Serializable]
public class AthleteThornProperty : AthleteProperty
{
    public override int ID
    {
        get { return 6; }
    }
    public override bool InGameProperty { get { return true; } }
}

[System.Serializable]
public class AthleteSpearProperty : AthleteProperty
{
    public override int ID
    {
        get { return 7; }
    }

    public override StatBuff GetBuff(PropertyCheckData data)
    {
        return new StatBuff { DefenceIgnore = 10 };
    }
}

[System.Serializable]
public class AthleteFastCastProperty : AthleteProperty
{
    public override int ID
    {
        get { return 8; }
    }

    public override StatBuff GetBuff(PropertyCheckData data)
    {
        return new StatBuff { SkillSpeed = 10 };
    }
}

/// <summary>
/// Has no hooks of its own. Its effect is the condition floor of -10 that Athlete applies through
/// HasProperty, and the Negative trait likewise caps condition at 9.
/// </summary>
[System.Serializable]
public class AthletePositiveProperty : AthleteProperty
{
    public override int ID
    {
        get
        {
            return 9;
        }
    }
}

[System.Serializable]
public class AthleteNegativeProperty : AthleteProperty
{
    public override int ID
    {
        get
        {
            return 10;
        }
    }
}

[System.Serializable]
public class AthleteSlowManProperty : AthleteProperty
{
    public override int ID
    {
        get { return 11; }
    }

    public override StatBuff GetBuff(PropertyCheckData data)
    {
        return new StatBuff { MoveSpeed = -1 };
    }
}

[System.Serializable]
public class AthleteWinningMindProperty : AthleteTargetProperty
{
    public override int ID
    {
        get { return 12; }
    }

    public override ActionTargetBreaker CreateEnemyBreaker(IRandomInterface rnd)
    {
        return new ActionTargetBreaker(ActionTargetPolicy.LiveLong, rnd);
    }
}
