/// <summary>
/// Rebuilds a team's athlete list from a roster ID packet, linking each stored athlete back to the
/// team.
/// </summary>
public class TeamInfoSync
{
    [SubscribePacket]
    public static void OnSyncTeamAthletes(SyncTeamAthletesPacket packet)
    {
        var team = Store.Global.Get<TeamInfo>(packet.ID);
        team.Athletes.Clear();
        foreach(int id in packet.Athletes)
        {
            var player = Store.Global.Get<Athlete>(id);
            player.Team = team;
            team.Athletes.Add(player);
        }
    }
}
