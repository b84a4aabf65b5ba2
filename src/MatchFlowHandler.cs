using System;
using System.Collections.Generic;
using System.Linq;

public enum MatchFlowStep
{
    Ready,
    Banpick,
    Game,
    GameEnd,
    Swap,
    Close,
}

/// <summary>
/// A client tells the server it has reached a step of the match; the int is the step's argument.
/// </summary>
[Serializable]
public class MatchFlowProcessPacket : TFMPacket
{
    public (MatchFlowStep, int) Step;
    // A set's end: the kills of the fixture's blue and red teams (MatchSchedule's) in that set.
    public (int, int) Kills;
}

// Server to clients: both lineups, as athlete IDs in playing order.
[Serializable]
public class MatchStartBanpickPacket : TFMPacket
{
    public List<int> BlueOrder;
    public List<int> RedOrder;
}

[Serializable]
public class MatchStartSelectPacket : TFMPacket
{
}

// Server to clients: the seconds left to swap athletes, or of a timed draft turn.
[Serializable]
public class MatchTimePacket : TFMPacket
{
    public int Time;
}

[Serializable]
public class MatchGameEndPacket : TFMPacket
{
}

// A lineup swap of two athletes (by ID) of the sender's team.
[Serializable]
public class SwapAthletePacket : TFMPacket
{
    public int From;
    public int To;
}

/// <summary>
/// The server's view of one fixture of today's multiplayer matches, shared by its two teams. Each
/// phase moves on once every connected player of the fixture has reported the step that ends it;
/// a team nobody plays (a bot, or a player who left) is not waited for.
/// </summary>
public class MatchFlowState
{
    // Seconds the players have to swap athletes before a set starts on its own.
    public const int SwapSeconds = 30;

    public MatchSchedule Match;
    public MatchPhase Phase = MatchPhase.Tutorial;
    public int Set = 1;
    // The seconds left of the swap time, or of a player's draft turn (GamePlusData.BanpickTime; 0 is no limit).
    public float SwapTime;
    // The draft's moves made so far in this set.
    public int DraftTurn;

    // The steps each player reported in this set.
    private readonly HashSet<(int, MatchFlowStep)> Reports = new HashSet<(int, MatchFlowStep)>();

    // Sides change every set, as in MatchHandler.
    public TeamInfo BlueTeam => Set % 2 == 0 ? Match.RedTeam : Match.BlueTeam;
    public TeamInfo RedTeam => Set % 2 == 0 ? Match.BlueTeam : Match.RedTeam;

    private List<int> Players => new[] { Match.BlueTeam.ID, Match.RedTeam.ID }.Where(id => NetworkHandler.Instance.IsConnected(id)).ToList();

    // The step that ends each phase.
    private static MatchFlowStep EndOf(MatchPhase phase)
    {
        switch (phase)
        {
            case MatchPhase.Tutorial: return MatchFlowStep.Ready;
            case MatchPhase.Select: return MatchFlowStep.Banpick;
            case MatchPhase.BanPick: return MatchFlowStep.Swap;
            case MatchPhase.Ready: return MatchFlowStep.Game;
            case MatchPhase.InMatch: return MatchFlowStep.GameEnd;
            default: return MatchFlowStep.Close;
        }
    }

    // Set wins by team ID: a set's first GameEnd report names its winner (the step's argument) and its kills.
    private readonly Dictionary<int, int> Wins = new Dictionary<int, int>();
    private (int, int) Kills;
    public bool IsOver => Wins.Values.Any(w => w >= Match.NeedWin);

    public void Report(int playerIndex, MatchFlowStep step, int winner = -1, (int, int) kills = default)
    {
        if (step == MatchFlowStep.GameEnd && Phase == MatchPhase.InMatch && !Reports.Any(r => r.Item2 == step))
            SetWon(winner, kills);
        Reports.Add((playerIndex, step));
        var players = Players;
        // A decided fixture stays at its end: its players leave the match scene.
        while (players.Count > 0 && players.All(p => Reports.Contains((p, EndOf(Phase)))) && !(IsOver && Phase == MatchPhase.EndMatch))
            Next();
    }

    // The league records the fixture once a team has the sets it needs, with the kills of its sets.
    private void SetWon(int winner, (int, int) kills)
    {
        if (winner != Match.BlueTeam.ID && winner != Match.RedTeam.ID)
            return;
        Wins[winner] = Wins.GetValueOrDefault(winner) + 1;
        Kills = (Kills.Item1 + kills.Item1, Kills.Item2 + kills.Item2);
        if (IsOver)
            Match.ApplyMatchResult(Wins.GetValueOrDefault(Match.BlueTeam.ID), Wins.GetValueOrDefault(Match.RedTeam.ID), Kills.Item1, Kills.Item2);
    }

    private void Next()
    {
        switch (Phase)
        {
            case MatchPhase.Tutorial:
                Phase = MatchPhase.Select;
                Send(new MatchStartSelectPacket());
                break;
            case MatchPhase.Select:
                Phase = MatchPhase.BanPick;
                DraftTurn = 0;
                Taken.Clear();
                Send(new MatchStartBanpickPacket
                {
                    BlueOrder = BlueTeam.Athletes.Select(a => a.ID).ToList(),
                    RedOrder = RedTeam.Athletes.Select(a => a.ID).ToList()
                });
                BotMoves();
                break;
            case MatchPhase.BanPick:
                Phase = MatchPhase.Ready;
                SwapTime = SwapSeconds;
                Send(new MatchTimePacket { Time = SwapSeconds });
                break;
            case MatchPhase.Ready:
                Phase = MatchPhase.InMatch;
                Send(new MatchStartPacket { Seed = UnityEngine.Random.Range(0, 100000000), BlueStrategy = BlueTeam.Strategy, RedStrategy = RedTeam.Strategy });
                break;
            case MatchPhase.InMatch:
                Phase = MatchPhase.EndMatch;
                Send(new MatchGameEndPacket());
                break;
            default:
                // The next set starts over from the athlete select.
                Reports.Clear();
                Set++;
                Phase = MatchPhase.Select;
                Send(new MatchStartSelectPacket());
                break;
        }
    }

    // Counts the swap time down: every second the players see it, at zero the set starts. A timed
    // draft turn counts down the same way: at zero the AI moves for the side whose turn it is.
    public void Tick(float deltaTime)
    {
        var draft = Phase == MatchPhase.BanPick && SwapTime > 0;
        if (Phase != MatchPhase.Ready && !draft)
            return;
        int before = (int)Math.Ceiling(SwapTime);
        SwapTime -= deltaTime;
        int left = Math.Max(0, (int)Math.Ceiling(SwapTime));
        if (left == before)
            return;
        Send(new MatchTimePacket { Time = left });
        if (left == 0 && draft)
            BotMoves(true);
        else if (left == 0)
            Next();
    }

    // A player swaps two of their athletes in the swap time; both players see it.
    public void RequestSwap(int playerIndex, int from, int to)
    {
        if (Phase != MatchPhase.Ready)
            return;
        Send(new OnAthleteSwapPacket { Team = playerIndex, From = from, To = to });
    }

    // A player's ban or pick counts when it is the move the draft is at and that player's side's turn;
    // both players then make it.
    public void RequestBanPick(int playerIndex, int step, string champion)
    {
        if (Phase != MatchPhase.BanPick || step != DraftTurn)
            return;
        var (side, left, _) = Banpick.BanpickUtil.GetTurns(Store.Global.Get<TodayData>(0).BanpickRule)[step];
        if (left == 0 || (side == TeamType.Blue ? BlueTeam : RedTeam).ID != playerIndex)
            return;
        DraftTurn++;
        Taken.Add(champion);
        Send(new OnBanPickPacket { Team = playerIndex, ChampionID = champion });
        BotMoves();
    }

    // The draft's champions banned or picked so far in this set.
    private readonly List<string> Taken = new List<string>();

    // A side nobody plays (a bot, or a player who left) drafts on its turns by the AI fixtures'
    // rule (GameRunner.BestKnown): it bans the open champion the other side knows best, its next athlete picks the open
    // champion it knows best; so does a played side whose time ran out (timeUp), once. A player's turn starts its time.
    private void BotMoves(bool timeUp = false)
    {
        var today = Store.Global.Get<TodayData>(0);
        var turns = Banpick.BanpickUtil.GetTurns(today.BanpickRule);
        while (Phase == MatchPhase.BanPick && DraftTurn < turns.Count)
        {
            var (side, left, isPick) = turns[DraftTurn];
            var team = side == TeamType.Blue ? BlueTeam : RedTeam;
            if (left == 0 || Players.Contains(team.ID) && !timeUp)
            {
                SwapTime = left == 0 ? 0 : Store.Global.Get<GamePlusData>(0)?.BanpickTime ?? 0;
                if (SwapTime > 0)
                    Send(new MatchTimePacket { Time = (int)SwapTime });
                return;
            }
            timeUp = false;
            var open = GameRunner.OpenChampions(Store.Global.Config.Game, today).Where(n => !Taken.Contains(n)).ToList();
            var picks = turns.Take(DraftTurn).Count(t => t.Item1 == side && t.Item3);
            var athletes = isPick ? new List<Athlete> { team.Athletes[picks] } : (team == BlueTeam ? RedTeam : BlueTeam).Athletes.Take(Match.PlayerCount).ToList();
            var champion = GameRunner.BestKnown(open, athletes);
            DraftTurn++;
            Taken.Add(champion);
            Send(new OnBanPickPacket { Team = team.ID, ChampionID = champion });
        }
    }

    private void Send<T>(T packet) where T : TFMPacket
    {
        foreach (var player in Players)
            NetworkHandler.Instance.SendToPlayer(player, packet);
    }
}

/// <summary>
/// Runs the steps of the day's multiplayer matches on the server: each fixture moves on once both
/// of its players have reported the step.
/// </summary>
public class MatchFlowHandler
{
    public static MatchFlowHandler Instance { get; } = new MatchFlowHandler();

    private readonly Dictionary<int, MatchFlowState> States = new Dictionary<int, MatchFlowState>();

    // Today's fixtures: the 1v1's one match, or the league's matches of the day.
    public void InitMatchFlow()
    {
        States.Clear();
        var today = Store.Global.Get<TodayData>(0);
        var matches = Store.Global.Get<MultiplayData>(0).Type == MultiplayType.Pve
            ? new List<MatchSchedule> { Store.Global.Get<MatchSchedule>(0) }
            : Store.Global.Query<MatchSchedule>(m => m.Date.Season == today.Time.Season && m.Date.Day == today.Time.Day);
        foreach (var match in matches)
        {
            // A fixture no player plays (two bots, or players who left) is played out here at once.
            if (!NetworkHandler.Instance.IsConnected(match.BlueTeam.ID) && !NetworkHandler.Instance.IsConnected(match.RedTeam.ID))
            {
                GameRunner.RunAutoSchedule(match, true, GamePlayType.Simulation);
                continue;
            }
            var state = new MatchFlowState { Match = match };
            States[match.BlueTeam.ID] = state;
            States[match.RedTeam.ID] = state;
        }
    }

    public MatchFlowState GetStateByTeam(int team)
    {
        return States[team];
    }

    public void Tick(float deltaTime)
    {
        foreach (var state in States.Values.Distinct().ToList())
            state.Tick(deltaTime);
    }

    [SubscribePacket]
    public static void OnBanPickRequest(BanPickRequestPacket packet)
    {
        if (NetworkHandler.Instance.State == NetworkConnectState.Server && Instance.States.TryGetValue(packet.PlayerIndex, out var state))
            state.RequestBanPick(packet.PlayerIndex, packet.Step, packet.ChampionID);
    }

    [SubscribePacket]
    public static void OnProcess(MatchFlowProcessPacket packet)
    {
        if (NetworkHandler.Instance.State != NetworkConnectState.Server || !Instance.States.TryGetValue(packet.PlayerIndex, out var state))
            return;
        state.Report(packet.PlayerIndex, packet.Step.Item1, packet.Step.Item2, packet.Kills);
    }
}
