/*
 * Serializable base class for packets, carrying a player index.
 */
using System;

[Serializable]
public class TFMPacket
{
    public int PlayerIndex;
}
