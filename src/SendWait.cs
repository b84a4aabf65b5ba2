/*
 * Groups a packet with its connection and a broadcast flag.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class SendWait
{
    public IConnection Connection;
    public TFMPacket Packet;
    public bool IsBroadcasting;
}
