using System.Collections.Generic;

// The events published through EventHandler.Publish. Team IDs are TeamInfo IDs; 0 is the player's
// team in a single-player career.

public class GetItemEvent
{
    public int Type;
    public int ID;
    public int Level;
}

public class RecruitEvent
{
    public int ID;
}

// A team's final rank and games won and lost in a finished competition of the given level.
public class LeagueResultEvent
{
    public int ID;
    public int Level;
    public int Rank;
    public int WinGame;
    public int LoseGame;
}

public class GoWorldsEvent
{
}

public class WorldsWinEvent
{
}

// A contract signed for Year years.
public class ContractEvent
{
    public int Year;
}

public class DoneUpgradeEvent
{
}

// The answers of an interview that raised and lowered the locker room's mood.
public class InterviewEvent
{
    public int PositiveCount;
    public int NegativeCount;
}

public class CategoryUseEvent
{
    public ChampionCategory Category;
}

// One athlete's champion (Name) in a finished set of team Team.
public class ChampUseEvent
{
    public int Team;
    public string Name;
    public bool IsWin;
    public int Kill;
    public int Assist;
    public int Death;
}

// A finished set from the side of MyTeam: kills and the sides' average stats.
public class GameResultEvent
{
    public int MyTeam;
    public int MyKill;
    public int EnemyKill;
    public int MyAverStat;
    public int EnemyAverStat;
}

public class GameWinEvent
{
    public int MyTeam;
    public bool IsSuddenDeath;
}

// A won match, with the sets MyTeam took.
public class MatchWinEvent
{
    public int MyTeam;
    public int MySet;
}

// A finished match: the GameStat IDs of its sets in order.
public class MatchGameSetEvent
{
    public List<int> GameStatIDs;
}

public class GhostStackEvent
{
    public int Stack;
}
