/*
 * Serializable packet carrying the team ID a player requests.
 */
using UnityEngine;

[System.Serializable]
public class SelectTeamPacket : TFMPacket
{
    public int Team;
}
