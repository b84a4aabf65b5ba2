/*
 * Renders one team row in the team-select list, either for a team a player holds or for a bot
 * team, and sends requests tied to that team. Init or InitBot must run first, because ViewMember
 * and ChangeTeam use the handler, popup and team ID those methods store.
 */
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;

public class TeamSelectSlot : MonoBehaviour
{
    public UILayoutConfig LayoutConfig;

    public Image Logo;
    public Text Name;
    public Text Attack;
    public Text Defence;
    public Text Player;

    public GameObject BigView;
    public GameObject SmallView;
    public GameObject SmallChange;

    private LeagueLobby Handler;
    private int TeamID;
    private AthleteInfoPopup Info;

    public void Init(LeagueLobby handler, AthleteInfoPopup info, TeamInfo t, ulong steamID)
    {
        Handler = handler;
        Info = info;
        TeamID = t.ID;
        Logo.sprite = t.Logo;
        Name.text = t.Name;
        Attack.text = string.Format("{0}", t.Attack);
        Defence.text = string.Format("{0}", t.Defence);
        BigView.SetActive(true);
        SmallView.SetActive(false);
        SmallChange.SetActive(false);
        // The local player's own name is drawn in the highlighted yellow color and other players'
        // names in white.
        if (steamID == SDK.Matchmaking.Id)
        {
            Player.color = LayoutConfig.GetColor("MainSelectedYellow");
        }
        else
        {
            Player.color = LayoutConfig.GetColor("White");
        }
        Player.text = SDK.Matchmaking.GetFriend(steamID).Name;
    }

    public void InitBot(LeagueLobby handler, AthleteInfoPopup info, TeamInfo t, int index)
    {
        TeamID = t.ID;
        Handler = handler;
        Info = info;
        Logo.sprite = t.Logo;
        Name.text = t.Name;
        Attack.text = string.Format("{0}", t.Attack);
        Defence.text = string.Format("{0}", t.Defence);
        // Bot rows switch to the small view, with the change button visible.
        BigView.SetActive(false);
        SmallView.SetActive(true);
        SmallChange.SetActive(true);
        Player.color = LayoutConfig.GetColor("Property");
        Player.text = string.Format("Bot {0}", index);
    }

    public void ViewMember()
    {
        Info.Open(TeamID);
    }

    public void ChangeTeam()
    {
        // Asks the lobby owner to move this player to the team shown in this slot.
        Handler.SendPacket(NetworkHandler.Instance.NowLobby.Owner.Id, new SelectTeamPacket { Team = TeamID });
    }
}
