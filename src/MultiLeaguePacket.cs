/*
 * Packet and data types for a multiplayer league session: player count, ready state, finished
 * scenes, chat, and coaches moving in a waiting room. A packet sent by one player carries only its
 * own data (text, position, moving flag). The matching response adds whose it is, as an ID or a
 * ChatData with a PlayerIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum MultiLeagueState
{
    /// <summary>
    /// EndLeagueScenePacket reports which of these scenes a player has finished.
    /// </summary>
    Manage,
    Match,
}

[Serializable]
public class PlayerCountPacket : TFMPacket
{
    public int PlayerCount;
}

[Serializable]
public class ReadyStatePacket : TFMPacket
{
    public HashSet<int> Ready;
}

// A player has finished the scene of the given state.
[Serializable]
public class EndLeagueScenePacket : TFMPacket
{
    public MultiLeagueState State;
}

[Serializable]
public class ChatData
{
    public int PlayerIndex;
    public string Text;
}

[Serializable]
public class ChatPacket : TFMPacket
{
    public string Text;
}

[Serializable]
public class ChatResponsePacket : TFMPacket
{
    public ChatData Data;
}

[Serializable]
public class ClearWaitingPacket : TFMPacket
{
}

/// <summary>
/// A coach in the waiting room, at Pos.
/// </summary>
public class Waiting
{
    public int PlayerIndex;
    public Vector2 Pos;
    public bool IsMoving;
}

[Serializable]
public class WaitingEnterPacket : TFMPacket
{
    public int ID;
    public float X;
    public float Y;
}

[Serializable]
public class WaitingMovePacket : TFMPacket
{
    public float X;
    public float Y;
}

[Serializable]
public class WaitingMoveResponsePacket : TFMPacket
{
    public int ID;
    public float X;
    public float Y;
}

[Serializable]
public class WaitingMoveStatePacket : TFMPacket
{
    /// <summary>
    /// The response adds the ID of the coach whose moving state changed.
    /// </summary>
    public bool IsMove;
}

[Serializable]
public class WaitingMoveStateResponsePacket : TFMPacket
{
    public int ID;
    public bool IsMove;
}
