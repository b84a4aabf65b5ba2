/*
 * Pairs a NewsID with the FirstTeam list of integer IDs.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RosterConfirmPacket: TFMPacket
{
    public int NewsID;
    public List<int> FirstTeam;
}
