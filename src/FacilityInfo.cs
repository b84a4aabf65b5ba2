/*
 * Holds a savable team record (roster, display data, strategy and bot behaviour) plus two plain
 * serializable records for facility limits and recruit slot state. The team's read-only properties
 * recompute names, logos, strength averages and salary totals from the roster each time they are
 * read. AddAthlete and RemoveAthlete keep each athlete's Team back-reference and the Athletes list
 * in step, and broadcast the resulting roster to clients. MultiAIProcessDay plays a day for the
 * team by sending the same packets a player would, while ProcessDay and ProcessSeason reshuffle
 * members and strategy for teams whose UseKey is false. Init sets UseKey for ID 0 when the network
 * state is not in-game.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

[Serializable]
public class TeamInfo : Savable
{
    public string NameKey;
    public int Symbol;
    public int Hair;
    public Strategy Strategy;
    public CustomLogoData CustomLogo;

    public ulong? LastPlayer;
    public string SteamName
    {
        get
        {
            // With no LastPlayer the name is "Bot" plus the team ID; a known id with no friend
            // record, or a friend without a name, yields an empty string.
            if (LastPlayer == null)
            {
                return string.Format("Bot {0}", ID);
            }
            var steamId = LastPlayer.Value;
            var friend = SDK.Matchmaking.GetFriend(steamId);
            if (friend == null)
            {
                return "";
            }
            return friend.Name ?? "";
        }
    }

    public string ChangedKey;

    [ReferenceList]
    public List<Athlete> Athletes = new ();

    /// <summary>
    /// When true, Name returns NameKey unlocalized, Logo skips the AI team override, added athletes
    /// go to Academy, removed athletes are not deleted, and ProcessDay and ProcessSeason return at
    /// once.
    /// </summary>
    public bool UseKey;

    public Sprite Logo
    {
        get
        {
            // A Symbol above zero indexes the config logo table; zero or below falls back to
            // CustomLogo, which must then be set.
            if (Symbol > 0)
            {
                var logo = Store.Global.Config.TeamLogo.Symbol[Symbol];
                if (UseKey)
                {
                    return logo;
                }
                return CommonStore.Data.AITeamData?.GetSymbol(Symbol) ?? logo;
            }
            else
            {
                return CustomLogo.Logo;
            }
        }
    }

    public int Attack
    {
        get
        {
            // Only FirstTeam athletes count, and the mean is floored: attacks 10 and 11 give 10.5,
            // which becomes 10. The empty check matters because Average throws on an empty
            // sequence.
            var list = Athletes
                .Where(a => a.Belong == AthleteBelong.FirstTeam)
                .ToList();
            if (list.Count == 0)
            {
                return 0;
            }
            return Mathf.FloorToInt((float)list.Average(a => a.Attack));
        }
    }

    public int Defence
    {
        get
        {
            var list = Athletes
                .Where(a => a.Belong == AthleteBelong.FirstTeam)
                .ToList();
            if (list.Count == 0)
            {
                return 0;
            }
            return Mathf.FloorToInt((float)list.Average(a => a.Defence));
        }
    }

    public string Name
    {
        get
        {
            // Precedence is ChangedKey, then raw NameKey for UseKey teams, then the AI team data
            // name, then the localized NameKey.
            if (ChangedKey != null)
            {
                return ChangedKey;
            }
            if (UseKey)
            {
                return NameKey;
            }
            return CommonStore.Data.AITeamData?.GetName(Symbol) ?? I18n.Info.Table.Get(NameKey);
        }
    }

    public int NextSalary => Athletes.Sum(a => a.NextSalary);

    public Competition Participating
    {
        get
        {
            // A tournament this season that lists this team wins over a league; the league query
            // runs either way.
            var league = Store.Global.QuerySingle<Competition>(
                t => t is League && Store.Global.Get<TodayData>(0).Time.Season == t.Season && t.Teams.Contains(this)
            );
            return Store.Global.QuerySingle<Competition>(
                t => t is Tournament && Store.Global.Get<TodayData>(0).Time.Season == t.Season && t.Teams.Contains(this)
            ) ?? league;
        }
    }

    public int AthleteLevel
    {
        get
        {
            if (Athletes.Count == 0)
            {
                return 0;
            }
            // Integer division truncates: stat sums 100 and 101 give 201 / 2 = 100.
            return Athletes.Sum(a => a.StatSum) / Athletes.Count;
        }
    }

    public int Value
    {
        get
        {
            return Athletes.Sum(a => a.Salary);
        }
    }

    public int Stat
    {
        get
        {
            // Each athlete's StatSum is divided by 6 before summing, so remainders drop per
            // athlete: two athletes at 11 give 1 + 1 = 2, not 22 / 6 = 3.
            return Athletes.Sum(a => a.StatSum / 6);
        }
    }

    public void AddAthlete(Athlete athlete)
    {
        // The old team's RemoveAthlete runs first, so its roster sync is broadcast before this
        // team's.
        if (athlete.Team != null)
        {
            athlete.Team.RemoveAthlete(athlete);
        }
        athlete.Team = this;
        athlete.MarkStatHistory();
        // Picks the smallest Order not yet used in the roster: with orders 0, 1 and 3 taken, the
        // newcomer gets 2.
        int order = 0;
        while (Athletes.Any(a => a.Order == order))
        {
            order++;
        }
        athlete.Order = order;
        if (UseKey)
        {
            athlete.ChangeBelong(AthleteBelong.Academy);
        }
        else
        {
            athlete.ChangeBelong(AthleteBelong.FirstTeam);
        }
        // Added last so the broadcast snapshot includes the newcomer's ID.
        Athletes.Add(athlete);

        // 転籍、トレード
        NetworkHandler.Instance.BroadcastToClient(
            new SyncTeamAthletesPacket()
            {
                ID = ID,
                Athletes = Athletes.Select(a => a.ID).ToList()
            },
            true
        );
    }

    public void RemoveAthlete(Athlete athlete)
    {
        Athletes.Remove(athlete);
        // Participating re-runs its queries on each read, so it is evaluated twice here.
        if (Participating != null && Participating.IsEnd == false)
        {
            Participating.RemovePlayer(athlete);
        }
        // Reads athlete.Team before it is cleared below; for teams without UseKey the athlete's
        // name is unpublished, its history cleared and it is deleted from the store.
        if (!athlete.Team.UseKey)
        {
            Store.Global.Get<TodayData>(0).UnpublishName(athlete.Name);

            athlete.StatHistory.Clear();
            Store.Global.Delete(athlete);
        }
        athlete.Team = null;

        NetworkHandler.Instance.BroadcastToClient(
            new RemoveAthletePacket()
            {
                ID = athlete.ID
            },
            true
        );

        // 転籍、トレード
        NetworkHandler.Instance.BroadcastToClient(
            new SyncTeamAthletesPacket()
            {
                ID = ID,
                Athletes = Athletes.Select(a => a.ID).ToList()
            },
            true
        );
    }

    public void MultiAIProcessDay()
    {
        // 常に自動成長
        foreach (var athlete in Athletes)
        {
            // Candidates are Attack, Defence and each existing exp, plus "New" while fewer than
            // four exps exist; the loop relies on PlusPoint lowering RemainPoint.
            var points = new List<string>()
            {
                "Attack",
                "Defence",
            };
            foreach (var exp in athlete.GetExps())
            {
                points.Add(exp.Name);
            }
            if (athlete.GetExps().Count < 4)
            {
                points.Add("New");
            }

            while (athlete.RemainPoint > 0)
            {
                athlete.PlusPoint(points.RandomSelect(new UnityRandom()));
            }
        }


        // Uses this team's own TodayData, whereas ProcessDay reads the shared entry at index 0.
        var today = Store.Global.Get<TodayData>(ID);

        // 先発選手を決める
        var firstTeam = new List<Athlete>(Athletes);
        // If exactly one of the pair is over 23 the younger sorts first; otherwise higher StatSum
        // first. Ages 22 (stat 50) and 30 (stat 90) put the 22-year-old first. The top four become
        // ok.
        firstTeam.Sort((a, b) =>
        {
            if ((a.Age > 23) != (b.Age > 23))
            {
                return a.Age.CompareTo(b.Age);
            }

            return b.StatSum.CompareTo(a.StatSum);
        });
        var ok = firstTeam.Take(4).ToList();

        // 給料計算
        int costTotal = ok.Sum(
            o => o.NextSalary
        );

        // 活動中、休んでる選手がいたら訓練する
        while (today.RemainActivity > 0)
        {
            // Every remaining activity goes to the top-ranked athlete, so ok must be non-empty,
            // and the loop depends on CreateResult lowering RemainActivity.
            StreamingHandler.CreateResult(
                ok[0].ID,
                100 // 一番いいボーナスを得る
            );
        }

        // 処理可能なニュースを処理する
        foreach (var news in today.NewsAll.Where(ni => ni.NeedConfirm).ToList())
        {
            // NewsID is the position in the full NewsAll list, not in the filtered copy being
            // iterated.
            var index = today.NewsAll.FindIndex(ni => ni == news);
            if (news is RosterNews)
            {
                // 強い順に
                var fromStrong = new List<Athlete>(Athletes);
                // Roster confirmation fields the PlayerCount strongest athletes by StatSum.
                fromStrong.Sort((a, b) => b.StatSum.CompareTo(a.StatSum));
                NetworkHandler.Instance.SendToServerBot(ID,
                    new RosterConfirmPacket()
                    {
                        FirstTeam = fromStrong.Take(Store.Global.Get<TodayData>(0).PlayerCount)
                            .Select(a => a.ID)
                            .ToList(),
                        NewsID = index
                    }
                );
            }
            else if (news is ContractNews)
            {
                // Contracts renew the four chosen athletes and cancel everyone else.
                NetworkHandler.Instance.SendToServerBot(ID,
                    new ContractConfirmPacket()
                    {
                        NewsID = index,
                        Ok = new HashSet<int>(ok.Select(x => x.ID)),
                        Cancel = new HashSet<int>(Athletes.Where(a => !ok.Contains(a)).Select(a => a.ID))
                    }
                );
            }
            else if (news is SponserNews)
            {
                // Sponsor offers are taken in order: indices 0 through SponserLimit - 1.
                int limit = today.Facility.SponserLimit;
                var select = new List<int>();
                for (int i = 0; i < limit; i++)
                {
                    select.Add(i);
                }

                NetworkHandler.Instance.SendToServerBot(ID,
                    new SponserConfirmPacket()
                    {
                        Selected = select,
                        NewsID = index,
                    }
                );
            }
        }

        // The upgrade budget is current gold minus the next salaries of the four chosen athletes.
        int money = today.Gold - costTotal;

        // 考えるのをやめたAI戦略
        foreach (var upgrade in Store.Global.Config.AIPlayConfig.UpradeOrder)
        {
            // Upgrades go in config order; done or not-yet-allowed entries are skipped, but the
            // first unaffordable one stops the loop: with 300 money and a 400 cost, cheaper later
            // upgrades wait.
            if (upgrade.IsDone(ID))
            {
                continue;
            }

            if (!upgrade.OkPre(ID))
            {
                continue;
            }

            if (upgrade.Cost > money)
            {
                break;
            }

            upgrade.Apply(ID);
            money -= upgrade.Cost;
        }

        // A recruit starts only with at least 500 money, slot 0 empty, room under AthleteLimit and
        // a 30% roll.
        if (money >= 500
            && today.Recruits[0].NowState == RecruitInfo.State.Empty
            && today.Facility.AthleteLimit > Athletes.Count
            && UnityEngine.Random.Range(0f, 1f) <= 0.3f)
        {
            // 募集開始
            do
            {
                // タブ変更しながら、可能になるまで頑張る
                var type = Store.Global.Config.Recruits.RandomSelect(new UnityRandom());
                // Tabs are redrawn until their bit is set in RecruitUsable: a mask of 5 allows
                // tabs 0 and 2.
                today.Recruits[0].Tab = Store.Global.Config.Recruits.FindIndex(r => r == type);
            } while ((today.Facility.RecruitUsable & (1 << today.Recruits[0].Tab)) == 0);
            today.TryRecruit(0);
        }
        // A finished recruit is taken only if affordable and bit 256 of TodayType is set; it is
        // kept when fewer than four current athletes have a higher StatSum, else discarded.
        if (today.Recruits[0].NowState == RecruitInfo.State.Result
            && money > today.Recruits[0].Result.Salary
            && (today.TodayType & 256) != 0)
        {
            // 強いならもらうし、スロットに空きがある場合はもらう

            var strongerCount = Athletes.Count(a => a.StatSum > today.Recruits[0].Result.StatSum);
            if (strongerCount < 4)
            {
                today.Recruit(0);
            }
            else
            {
                today.RemoveRecruit(0);
            }
        }
    }

    public void ProcessDay(IRandomInterface rand)
    {
        if (UseKey == true)
        {
            return;
        }
        // 解雇入団シミュレーション
        var today = Store.Global.Get<TodayData>(0);
        // On the day equal to AfterStart there is a 50% chance of swapping one member.
        if (today.AfterStart == today.Time.Day && rand.Range(0f, 1f) <= 0.5f)
        {
            ChangeMember(rand);
        }

        // The first PlayerCount athletes in list order become FirstTeam and the rest Academy, so
        // the roster must hold at least PlayerCount athletes or indexing throws.
        for (int i = 0; i < today.PlayerCount; i++)
        {
            Athletes[i].Belong = AthleteBelong.FirstTeam;
        }
        for (int i = today.PlayerCount; i < Athletes.Count; i++)
        {
            Athletes[i].Belong = AthleteBelong.Academy;
        }

        // Every athlete is adjusted toward the stat level configured for this team's NameKey.
        var config = Store.Global.Config.FindTeam(NameKey);
        foreach (var a in Athletes)
        {
            Store.Global.Get<AIGrowthData>(0).AdjustAthlete(
                rand,
                config.TeamStatLevel,
                a
            );
        }
    }

    private void ChangeMember(IRandomInterface rand)
    {
        var config = Store.Global.Config.FindTeam(NameKey);

        // A random athlete leaves; the newcomer is built from the team config and adjusted against
        // the remaining roster before being added.
        var leaving = Athletes.RandomSelect(rand);
        RemoveAthlete(leaving);

        var newcomer = config.CreateAthlete(rand);

        Store.Global.Get<AIGrowthData>(0).Adjust(
            rand,
            newcomer,
            Athletes
        );
        AddAthlete(newcomer);
    }

    public void ResetStrategy(IRandomInterface rand)
    {
        // Team 0 keeps its current strategy.
        if (ID == 0)
        {
            return;
        }
        // Level is the competition's Level, or 4 with none, plus 1 on Hard or 3 on Unfair, minus
        // 1. Above 0 randomizes Timing, above 1 Combo, above 2 Distance: a level-2 competition on
        // normal gives 1, so only Timing.
        Strategy = default;

        // 大会の難度に合わせて戦略を調整する
        int level = Participating?.Info.Level ?? 4;
        // ハードは+1、アンフェアは+3
        var plus = Store.Global.Get<GamePlusData>(0);
        if (plus != null)
        {
            if (plus.Difficulty == GameDifficulty.Hard)
            {
                level++;
            }
            if (plus.Difficulty == GameDifficulty.Unfair)
            {
                level += 3;
            }
        }
        level -= 1;

        if (level > 0)
        {
            Strategy.Timing = (StrategyUltTiming)rand.Range(0, 2);
        }
        if (level > 1)
        {
            Strategy.Combo = (StrategyUltCombo)rand.Range(0, 2);
        }
        if (level > 2)
        {
            Strategy.Distance = (StrategyAllyDistance)rand.Range(0, 2);
        }
    }

    public void ProcessSeason(IRandomInterface rand)
    {
        if (UseKey == true)
        {
            return;
        }

        // Swaps a member before resetting strategy each season.
        ChangeMember(rand);
        ResetStrategy(rand);
    }

    public override void Init(Config config, Store store)
    {
        base.Init(config, store);

        // Outside an in-game network state, team 0 is switched to UseKey.
        if (NetworkConnectStateExt.IsInGame(NetworkHandler.Instance.State) == false)
        {
            if (ID == 0)
            {
                UseKey = true;
                return;
            }
        }
    }
}

[Serializable]
public class FacilityInfo
{
    public int EquipSlotLimit;
    public int EquipCost;
    public int RecruitSpeed;
    public int RecruitCost;
    public int ContractCost;
    public int Property;
    public bool CanUseCategoryNew;
    public bool CanUseComboStrategy;
    public bool CanUseDistanceStrategy;
    public long Upgraded = 1;

    public int AthleteLimit = 6;
    public int SimulationLimit = 1;
    public int EquipSpeed = 10;
    /// <summary>
    /// Bit mask of usable recruit tabs, tested as 1 &lt;&lt; Tab; the default 1 allows only tab 0.
    /// </summary>
    public int RecruitUsable = 1;
    public int RecruitLimit = 1;
    public int SponserLimit = 1;
    public int TrainingLimit = 3;
    public int MaxActivity = 1;
    public int MaxStrategy = 1;
}

[Serializable]
public class RecruitInfo
{
    /// <summary>
    /// MultiAIProcessDay starts a recruit only from Empty and reads Result only in the Result
    /// state.
    /// </summary>
    public enum State
    {
        Empty,
        Progress,
        Result,
    }

    public State NowState;
    public int Wait;
    public string Type;
    public Athlete Result;
    public int Tab;
    public bool NeedCheck = false;
}
