/*
 * One chunk of a serialized message; IsDone marks the final chunk.
 */
using System;

[Serializable]
public class LobbyBufferPacket
{
    public byte[] Buffer;
    public bool IsDone;
}
