using System;
using System.Collections.Generic;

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

// Server to clients: the seconds left to swap athletes.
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
/// The server's view of one team in today's multiplayer match.
/// </summary>
public class MatchFlowState
{
    public MatchPhase Phase;

    public void RequestSwap(int playerIndex, int from, int to)
    {
        throw new NotImplementedException();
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

    public void InitMatchFlow()
    {
        throw new NotImplementedException();
    }

    public MatchFlowState GetStateByTeam(int team)
    {
        return States[team];
    }
}
