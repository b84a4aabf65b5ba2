/*
 * Listens for game events and turns each one into platform stat updates and achievement unlocks
 * through SDK.Instance. Most handlers add one to a stat and set an achievement, sometimes after
 * filtering on the event's team, rank, level or value. Long-running counters are also kept in the
 * stored EventData under "Achievement/..." keys. Each counter is added to first and then read
 * back, so thresholds such as 5000 kills compare against totals that persist across events.
 * CheckGameSet walks every game of a finished match to judge lineups, champion streaks,
 * substitutions and the five-game win pattern.
 */
using System;
using System.Linq;

public static class AchievementChecker
{
    /// <summary>
    /// Looked up from the global store on every access rather than cached, so each use sees
    /// whatever entry is currently stored under ID 0.
    /// </summary>
    static EventData Saved => Store.Global.Get<EventData>(0);

    [SubscribeEvent(SingleOnly = true)]
    public static void CheckLeagueWin(MatchWinEvent e)
    {
        // Only events whose MyTeam is 0 count; the same team-0 test recurs throughout this class.
        if (e.MyTeam != 0)
            return;
        // Also requires MySet to be exactly 2.
        if (e.MySet != 2)
            return;

        SDK.Instance.AddStatInt("TotalLeagueWinCount", 1);
        SDK.Instance.SetAchievement("01_FIRST_WIN");
    }

    [SubscribeEvent(SingleOnly = true)]
    public static void CheckLeagueResult(LeagueResultEvent e)
    {
        // Only a first-place finish counts. Levels 1 to 4 each map to one league achievement, and
        // any other level reaches only the unbeaten check below.
        if (e.Rank != 1)
            return;
        if (e.Level == 1)
        {
            SDK.Instance.AddStatInt("AmateurLeague", 1);
            SDK.Instance.SetAchievement("03_AMATEUR");
        }

        if (e.Level == 2)
        {
            SDK.Instance.AddStatInt("SemiProLeague", 1);
            SDK.Instance.SetAchievement("04_SEMI_PRO");
        }

        if (e.Level == 3)
        {
            SDK.Instance.AddStatInt("Pro2League", 1);
            SDK.Instance.SetAchievement("05_PRO_2");
        }

        if (e.Level == 4)
        {
            SDK.Instance.AddStatInt("Pro1League", 1);
            SDK.Instance.SetAchievement("06_PRO_1");
        }

        // Checked only after the rank filter, so an unbeaten run that did not finish first unlocks
        // nothing.
        if (e.LoseGame == 0)
        {
            SDK.Instance.AddStatInt("NoLoseLeague", 1);
            SDK.Instance.SetAchievement("12_NEVER_LOSE");
        }
    }

    [SubscribeEvent(SingleOnly = true)]
    public static void CheckRecruit(RecruitEvent a)
    {
        SDK.Instance.AddStatInt("TotalRecruitCount", 1);
        SDK.Instance.SetAchievement("02_FIRST_RECRUIT");
    }

    [SubscribeEvent(SingleOnly = true)]
    public static void CheckWorldsChampion(WorldsWinEvent a)
    {
        SDK.Instance.AddStatInt("WorldsChampion", 1);
        SDK.Instance.SetAchievement("07_WORLD");
    }

    [SubscribeEvent(SingleOnly = true)]
    public static void CheckGoWorlds(GoWorldsEvent a)
    {
        SDK.Instance.AddStatInt("WorldsGo", 1);
        SDK.Instance.SetAchievement("13_WORLD_START");
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckLegendItem(GetItemEvent e)
    {
        if (e.Level != 4)
            return;

        SDK.Instance.AddStatInt("LegendItemCount", 1);
        SDK.Instance.SetAchievement("10_LEGEND");
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckGameWin(GameWinEvent e)
    {
        if (e.MyTeam != 0)
            return;
        if (e.IsSuddenDeath)
        {
            SDK.Instance.AddStatInt("SuddenDeathWin", 1);
            SDK.Instance.SetAchievement("14_SUDDEN_DEATH");
        }
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckGameResult(GameResultEvent e)
    {
        if (e.MyTeam != 0)
            return;

        // The stored total is incremented before it is read, so kill already includes this game.
        // For example, 4990 stored plus 12 gives 5002 and unlocks the 5000 achievement.
        Saved.Add("Achievement/Kill", e.MyKill);
        int kill = Saved.GetInt("Achievement/Kill");
        // MaxStatInt receives the running total, which only grows, while TotalKillCounts adds just
        // this game's kills.
        SDK.Instance.MaxStatInt("MaxKillCounts", kill);
        SDK.Instance.AddStatInt("TotalKillCounts", e.MyKill);

        if (kill >= 5000)
            SDK.Instance.SetAchievement("17_KILL_5000");
        
        // Team 0 has more kills while its average stat is at least 10 lower; for example, 70
        // against 80 qualifies because 70 <= 80 - 10.
        if (e.MyKill > e.EnemyKill &&
            e.MyAverStat <= e.EnemyAverStat - 10)
        {
            SDK.Instance.AddStatInt("BanpickWin", 1);
            SDK.Instance.SetAchievement("24_WIN_BANPICK");
        }
        
        // The mirror case: fewer kills despite an average stat at least 10 higher.
        if (e.MyKill < e.EnemyKill &&
            e.MyAverStat >= e.EnemyAverStat + 10)
        {
            SDK.Instance.AddStatInt("BanpickLose", 1);
            SDK.Instance.SetAchievement("25_LOSE_BANPICK");
        }
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckInterview(InterviewEvent e)
    {
        // Both tallies accumulate in storage while the SDK stats receive only this interview's
        // counts; the 30 thresholds use the stored totals.
        Saved.Add("Achievement/LockerRoomUpCount", e.PositiveCount);
        Saved.Add("Achievement/LockerRoomDownCount", e.NegativeCount);
        int positive = Saved.GetInt("Achievement/LockerRoomUpCount");
        int negative = Saved.GetInt("Achievement/LockerRoomDownCount");
        SDK.Instance.AddStatInt("LockerRoomUpCount", e.PositiveCount);
        SDK.Instance.AddStatInt("LockerRoomDownCount", e.NegativeCount);

        if (positive >= 30)
            SDK.Instance.SetAchievement("20_LOCKER_ROOM_SUCCESS");
        if (negative >= 30)
            SDK.Instance.SetAchievement("19_LOCKER_ROOM_FAIL");
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckDoneUpgrade(DoneUpgradeEvent a)
    {
        SDK.Instance.AddStatInt("DoneUpgrade", 1);
        SDK.Instance.SetAchievement("11_UPGRADE_DONE");
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckContract(ContractEvent e)
    {
        SDK.Instance.MaxStatInt("MaxContractYear", e.Year);
        if (e.Year >= 5)
            SDK.Instance.SetAchievement("16_CONTRACT_5");
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckGhostStack(GhostStackEvent e)
    {
        SDK.Instance.MaxStatInt("MaxGhostStack", e.Stack);
        if (e.Stack >= 15)
            SDK.Instance.SetAchievement("27_GHOST");
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void UseAssassin(CategoryUseEvent e)
    {
        if (e.Category != ChampionCategory.Assassin)
            return;

        Saved.Add("Achievement/UseAssassinCount", 1);
        SDK.Instance.AddStatInt("UseAssassinCount", 1);
        // Read after the add, so the 100th assassin use is the one that unlocks.
        if (Saved.GetInt("Achievement/UseAssassinCount") >= 100)
            SDK.Instance.SetAchievement("26_ASSASSIN");
    }
    
    [SubscribeEvent(SingleOnly = true)]
    public static void CheckGameSet(MatchGameSetEvent e)
    {
        // Each game ID is resolved to its stored GameStat, and the list keeps the order that the
        // win pattern and consecutive-game checks below rely on.
        var gameStatList =
            e.GameStatIDs.Select(id => Store.Global.Get<GameStat>(id)).ToList();

        foreach (var gameStat in gameStatList)
        {
	        // The scenario achievements are judged only for games whose schedule has exactly four
	        // players.
	        if (gameStat.Schedule.PlayerCount != 4)
		        continue;
	        
            var myAthleteStats = gameStat.ChampStat
	            .Where(s => s.Athlete?.Team?.ID == 0).ToList();
            // All returns true on an empty sequence, so a game with no team-0 champion stats
            // satisfies both this test and the best-scenario test.
            if (myAthleteStats
                .All(p => p.Athlete.GetExp(p.Stat.Champion) == 0))
            {
                SDK.Instance.AddStatInt("WorstScenario", 1);
                SDK.Instance.SetAchievement("23_WORST_SCENARIO");
            }

            // Every team-0 athlete must be on a champion whose experience equals that athlete's
            // BestExp.
            if (myAthleteStats
                .All(p => p.Athlete.GetExp(p.Stat.Champion) == p.Athlete.BestExp))
            {
                SDK.Instance.AddStatInt("BestScenario", 1);
                SDK.Instance.SetAchievement("22_BEST_SCENARIO");

            }
        }
        
        var winList = new System.Collections.Generic.List<bool>();
        foreach (var gameStat in gameStatList)
        {
            // A game counts as won only when team 0 is on the side with the strictly higher score;
            // a tie records false.
            winList.Add((gameStat.BlueTeam?.ID == 0 && gameStat.BlueScore > gameStat.RedScore)
                        || (gameStat.RedTeam?.ID == 0 && gameStat.RedScore > gameStat.BlueScore));

            var myAthleteStats = gameStat.ChampStat
	            .Where(s => s.Athlete?.Team?.ID == 0).ToList();
            // Every configured champion's streak is updated each game: reset to 0 when no team-0
            // athlete played it, otherwise raised by one. Streaks live in storage and so carry
            // over between matches; 20 consecutive games on one champion unlocks the achievement.
            foreach(ChampionInfo champ in Store.Global.Config.Game.Champions)
            {
	            if (myAthleteStats.Find(p => p.Stat.Champion == champ.Name) == null)
	            {
		            Saved.Set("Achievement/Streak/" + champ.Name, 0);
	            }
	            else
	            {
		            Saved.Add("Achievement/Streak/" + champ.Name, 1);
	            }

	            SDK.Instance.MaxStatInt("LoveBanpick", Saved.GetInt("Achievement/Streak/" + champ.Name));
	            if (Saved.GetInt("Achievement/Streak/" + champ.Name) >= 20)
	            {
		            SDK.Instance.SetAchievement("21_LOVE_BANPICK");
	            }
            }
        }
        
        // Starts at 1 because each game is compared with the one before it; a one-game match skips
        // this loop.
        for (int i = 1; i < gameStatList.Count; i++)
        {
	        var prePlayers = gameStatList[i - 1].ChampStat
		        .Where(s => s.Athlete?.Team?.ID == 0).ToList();
	        var players = gameStatList[i].ChampStat
		        .Where(s => s.Athlete?.Team?.ID == 0).ToList();

	        // Counts team-0 athletes in this game who are absent from the previous game's team-0
	        // list. For example, two substitutions add 2 to the stored total that feeds the 100
	        // threshold.
	        int changeMemberCount = players.Count(
		        p => prePlayers.Find(pr => pr.Athlete == p.Athlete) == null);
	        
	        Saved.Add("Achievement/ChangeMember", changeMemberCount);
	        int changeMember = Saved.GetInt("Achievement/ChangeMember");
	        SDK.Instance.MaxStatInt("ChangeMemberCount", changeMember);
	        if (changeMember >= 100)
		        SDK.Instance.SetAchievement("18_CHANGE_100");

	        // Uses != 0, so stats whose athlete or team is null count as opponents here.
	        var preEnemies = gameStatList[i - 1].ChampStat
		        .Where(s => s.Athlete?.Team?.ID != 0).ToList();

	        // Team 0 must win this game, and every champion it plays must appear by name among the
	        // champions the opponents played in the previous game.
	        if (players.All(n => preEnemies.Any(en => en.Stat.Champion == n.Stat.Champion))
	            && winList[i])
	        {
		        SDK.Instance.AddStatInt("TeacherCount", 1);
		        SDK.Instance.SetAchievement("15_TEACHER");
	        }
        }

        // The sweep patterns apply only to matches of exactly five games: losing the first two and
        // winning the last three, or the reverse.
        if (winList.Count == 5)
        {
	        if(!winList[0] && !winList[1] && winList[2] && winList[3] && winList[4])
	        {
		        SDK.Instance.AddStatInt("ReverseSweepWin", 1);
		        SDK.Instance.SetAchievement("08_REVERSE_WIN");
	        }

	        if (winList[0] && winList[1] && !winList[2] && !winList[3] && !winList[4])
	        {
		        SDK.Instance.AddStatInt("ReverseSweepLose", 1);
		        SDK.Instance.SetAchievement("09_REVERSE_LOSE");
	        }
        }

    }
}
