/*
 * Fills one roster row as a human member, as a bot, or as an empty add-bot slot. The human
 * overloads set ready state, highlight and host tag from lobby and member data, and show kick and
 * change buttons by role. The bot overloads take either a sprite or stored logo data and invent a
 * coach. Each fill copies the shown name, team, hair and coach into public fields. Invite, AddBot
 * and bot kicks are passed back to the container.
 */
using UnityEngine;
using UnityEngine.UI;
using Samoyed.UI;
using UnityEngine.Serialization;

using Rand = Unext.Core.RandomExt;

public class LobbyTeamInfo : MonoBehaviour {

    [FormerlySerializedAs("Config")]
    public UILayoutConfig LayoutConfig;
    public HairConfig HairConfig;

    public Text SteamID;
    public Text TeamName;
    public Image TeamLogo;

    public GameObject KickButton;
    public GameObject Ready;
    public GameObject ReadyLabel;
    public GameObject ChangeButton;

    public GameObject InviteButton;

    private LobbyTeamContainer Container;
    private ILobby Lobby;
    private IFriend Member;
    private bool IsBot;
    /// <summary>
    /// The bot ID passed to RemoveBot when this row is kicked.
    /// </summary>
    private int BotID;

    /// <summary>
    /// Copies of what the row displays, set by each fill.
    /// </summary>
    public string SteamIDValue;
    public string TeamNameValue;
    public int Hair;
    public string CoachName;
    public CustomLogoData Logo;

    private TeamSelectPopup SelectPopup;

    public void Invite(){
        Container.InviteFriend();
    }

    public void AddBot(){
        Container.AddBot();
    }

    /// <summary>
    /// TeamSymbol holds base64 logo bytes. An empty value leaves the row untouched until the member
    /// publishes a logo.
    /// </summary>
    public void UpdateData(TeamSelectPopup selectPopup, ILobby lobby, IFriend member){
        var file = lobby.GetMemberData(member, "TeamSymbol");
        if(file == ""){
            return;
        }

        var name = lobby.GetMemberData(member, "TeamName");
        Logo.UpdateTexture(System.Convert.FromBase64String(file));
        UpdateData(selectPopup, lobby, member, Logo, name);
    }

    public void UpdateData(TeamSelectPopup selectPopup, ILobby lobby, IFriend member, CustomLogoData logo, string teamName){
        SelectPopup = selectPopup;
        IsBot = false;
        Lobby = lobby;
        Member = member;

        var run = lobby.GetData("RunCount");
        // A member is ready only when their IsReady value equals the lobby's current RunCount.
        // With RunCount "3", an IsReady of "2" reads as not ready. The host never shows as ready.
        Ready.SetActive(member.Id != lobby.Owner.Id && lobby.GetMemberData(member, "IsReady") == run);
        ReadyLabel.SetActive(Ready.activeSelf);

        TeamLogo.gameObject.SetActive(true);
        InviteButton.SetActive(false);

        if(member.Id == SDK.Matchmaking.Id){
            SteamID.color = LayoutConfig.GetColor("MainSelectedYellow");
        } else {
            SteamID.color = LayoutConfig.GetColor("White");
        }
        // Kick appears only on other members' rows, and only when the local user owns the lobby.
        KickButton.SetActive(member.Id != SDK.Matchmaking.Id && lobby.Owner.Id == SDK.Matchmaking.Id);
        
        // Change is offered only on the local user's own row in a saved league, and not when the
        // lobby is full.
        ChangeButton.SetActive(lobby.GetData("IsNewGame") == "False" && member.Id == SDK.Matchmaking.Id && lobby.MemberCount != lobby.MaxMembers);

        if(lobby.Owner.Id == member.Id){
            SteamID.text = $"[Host] {member.Name}";
        } else {
            SteamID.text = member.Name;
        }

        TeamName.text = teamName;
        Logo.UpdateTexture(logo.RawData);
        TeamLogo.sprite = Logo.Logo;

        SteamIDValue = SteamID.text;
        TeamNameValue = TeamName.text;

        // If CoachHair is missing or not a number, the previous Hair value is kept.
        if(int.TryParse(lobby.GetMemberData(member, "CoachHair"), out int hair)){
            Hair = hair;
        }
        CoachName = lobby.GetMemberData(member, "CoachName");
    }

    public void ChangeTeam(){
        SelectPopup.Open();
    }

    public void UpdateEmpty(LobbyTeamContainer container){
        Container = container;
    }

    /// <summary>
    /// Used for new games, where the logo is a sprite from LogoConfig.
    /// </summary>
    public void UpdateBot(LobbyTeamContainer container, int index, Sprite logo, string teamName){
        Container = container;
        IsBot = true;
        BotID = index;

        Ready.SetActive(false);
        ReadyLabel.SetActive(false);

        TeamLogo.gameObject.SetActive(true);
        
        SteamID.color = LayoutConfig.GetColor("Property");
        // Bots can be kicked only by the owner, and not in a saved league, where bots stand for
        // stored teams.
        KickButton.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");
        ChangeButton.SetActive(false);

        // In a saved league, the owner may invite someone into a bot's slot if the platform
        // supports invites.
        InviteButton.SetActive(NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False" && NetworkHandler.Instance.IsLobbyOwner && SDK.Matchmaking.SupportInviteFriend);

        SteamID.text = $"TFM Bot{index}";
        TeamName.text = teamName;
        TeamLogo.sprite = logo;
        Logo.UpdateTexture(logo);

        SteamIDValue = SteamID.text;
        TeamNameValue = TeamName.text;
        Hair = HairConfig.Hairs.RandomSelectIndex(new Rand.UnityRandom());
        CoachName = $"Coach Bot{index}";
    }

    /// <summary>
    /// Used for saved leagues, where the logo comes from the stored team's logo data.
    /// </summary>
    public void UpdateBot(LobbyTeamContainer container, int index, CustomLogoData logo, string teamName){
        Container = container;
        IsBot = true;
        BotID = index;

        Ready.SetActive(false);
        ReadyLabel.SetActive(false);

        TeamLogo.gameObject.SetActive(true);
        
        SteamID.color = LayoutConfig.GetColor("Property");
        KickButton.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");
        ChangeButton.SetActive(false);

        InviteButton.SetActive(NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False" && NetworkHandler.Instance.IsLobbyOwner && SDK.Matchmaking.SupportInviteFriend);

        SteamID.text = $"TFM Bot{index}";
        TeamName.text = teamName;
        Logo.UpdateTexture(logo.RawData);
        TeamLogo.sprite = Logo.Logo;

        SteamIDValue = SteamID.text;
        TeamNameValue = TeamName.text;
        Hair = HairConfig.Hairs.RandomSelectIndex(new Rand.UnityRandom());
        CoachName = $"Coach Bot{index}";
    }

    /// <summary>
    /// Bots are removed through the container. Humans are kicked with a chat command, only when the
    /// local user is host, and never on the host's own row.
    /// </summary>
    public void KickMember(){
        if(IsBot){
            Container.RemoveBot(BotID);
            return;
        }

        if(Lobby.Owner.Id != SDK.Matchmaking.Id){
            return;
        }
        if(Lobby.Owner.Id == Member.Id){
            // can't kick host
            return;
        }
        Lobby.SendChatString($"/kick {Member.Id}");
    }
}
