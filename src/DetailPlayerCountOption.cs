/*
 * Offers team sizes where button index i means (i+2)v(i+2), sending the choice through SingleLobby
 * and reading it back from the lobby's PlayerCount data for guests.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailPlayerCountOption : LeagueDetailOptions
{
    public SingleMatchLobby SingleLobby;
    protected override string OnHover(int idx)
    {
        return I18n.Info.Table.Get($"multiplayer.1v1.desc.player_count.{idx+2}v{idx+2}");
    }

    protected override void InitGuest()
    {
        int c = int.Parse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount"));
        Guest.GetComponent<Text>().text = $"{c}v{c}";
    }

    public override void InitGuestDesc()
    {
        int c = int.Parse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount"));
        // Subtracts 2 to turn the count back into a button index, so 3 gives index 1.
        Panel.Desc.text = OnHover(c - 2);
    }

    protected override void OnSelect(int idx)
    {
        SingleLobby.SetPlayerCount($"{idx+2}");
    }
}
