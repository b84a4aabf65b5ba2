/*
 * Serializable message between Stove lobby members, holding a type, a target member and a payload.
 */
using UnityEngine;
using System;

[Serializable]
public class StovePacket
{
    public StovePacketType Type;

    public ulong To;
    public int PacketId;
    public int SerialId;
    public bool IsLast;

    public byte[] Data;
}
