/*
 * Carries a team's roster as athlete IDs, in roster order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SyncTeamAthletesPacket : TFMPacket
{
    public int ID;
    public List<int> Athletes;
}
