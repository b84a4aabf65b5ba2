/*
 * Holds the lobby's team roster and the owner's bookkeeping for it. The owner keeps BotID and
 * Matching, a team-ID→member-ID map, and publishes them as JSON lobby data whenever they change.
 * Other clients read that data back every frame. Update picks one of two layouts: new games, where
 * member rows come first and bot rows follow, and saved leagues, where one row per stored team is
 * shown either as its matched member or as a bot. Row objects are grown or trimmed to TotalCount
 * before they are filled.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Maps a team ID to the member ID holding it. A team has at most one holder, and SetTeam and
/// ChangeTeam keep each member on one team.
/// </summary>
[System.Serializable]
public class TeamMatchingData {
    public Dictionary<int, ulong> Matching = new Dictionary<int, ulong>();
}

public class LobbyTeamContainer : MonoBehaviour {
    public List<GameObject> Teams = new List<GameObject>();
    public TeamLogoConfig LogoConfig;
    public Transform Container;
    public GameObject TeamInfoPrefab;
    public GameObject EmptyPrefab;

    /// <summary>
    /// For a saved game ("False") this is the number of stored teams. Otherwise it is bots plus
    /// humans, e.g. 3 bots + 4 members = 7.
    /// </summary>
    public int TotalCount => NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False" ? Store.Global.Count<TeamInfo>() : BotID.Count + NetworkHandler.Instance.NowLobby.MemberCount;

    public List<int> BotID;
    public TeamMatchingData Matching;

    public TeamSelectPopup SelectPopup;
    public GameObject Loading;

    /// <summary>
    /// Returns null for a team no member holds.
    /// </summary>
    public ulong? GetMatching(int id){
        if(Matching.Matching.ContainsKey(id)){
            return Matching.Matching[id];
        }
        return null;
    }
    
    /// <summary>
    /// Publishes the starting BotID and Matching before anything reads them. If this client owns
    /// the lobby, it also gives itself a team.
    /// </summary>
    private void Start() {
        var lobby = NetworkHandler.Instance;
        lobby.NowLobby.SetData("BotID", JsonConvert.SerializeObject(BotID));
        lobby.NowLobby.SetData("Matching", JsonConvert.SerializeObject(Matching));

        SDK.Matchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
        SDK.Matchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;

        if(lobby.IsLobbyOwner){
            SetTeam(SDK.Matchmaking.GetFriend(SDK.Matchmaking.Id));
        }
    }
    
    private void OnLobbyMemberLeave(ILobby lobby, IFriend member) {
        if(!NetworkHandler.Instance.IsLobbyOwner){
            return;
        }
        // A member SetTeam left unassigned has no team entry to free.
        if(!Matching.Matching.ContainsValue(member.Id)){
            return;
        }
        // Frees the team entry so that the slot counts as unclaimed, which UpdateLoadGame then
        // shows as a bot.
        var info = Matching.Matching.First(kvp => kvp.Value == member.Id);
        Matching.Matching.Remove(info.Key);

        NetworkHandler.Instance.NowLobby.SetData("Matching", JsonConvert.SerializeObject(Matching));
    }

    private void OnDestroy() {
        SDK.Matchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoined;
        SDK.Matchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
    }

    private void OnLobbyMemberJoined(ILobby lobby, IFriend friend) {
        if(!NetworkHandler.Instance.IsLobbyOwner){
            return;
        }
        SetTeam(friend);
    }

    /// <summary>
    /// Leaves the roster unchanged if the target team is taken. The id must already hold a team,
    /// because First needs a matching entry.
    /// </summary>
    public void ChangeTeam(ulong id, int team){
        if(Matching.Matching.ContainsKey(team)){
            return;
        }

        var origin = Matching.Matching.First(kvp => kvp.Value == id);
        Matching.Matching.Remove(origin.Key);

        Matching.Matching.Add(team, id);
        NetworkHandler.Instance.NowLobby.SetData("Matching", JsonConvert.SerializeObject(Matching));
    }

    /// <summary>
    /// Prefers the team this member last played, if it is free. Otherwise it takes the lowest free
    /// index from 0 up to the stored team count. If every index is taken, the member gets no entry.
    /// The map is published either way.
    /// </summary>
    private void SetTeam(IFriend friend){
        var info = Store.Global.QuerySingle<TeamInfo>(t => t.LastPlayer == friend.Id);

        if(info != null && !Matching.Matching.ContainsKey(info.ID)){
            Matching.Matching.Add(info.ID, friend.Id);
        } else {
            for(int i = 0; i < Store.Global.Count<TeamInfo>(); i ++){
                if(!Matching.Matching.ContainsKey(i)){
                    Matching.Matching.Add(i, friend.Id);
                    break;
                }
            }
        }
        NetworkHandler.Instance.NowLobby.SetData("Matching", JsonConvert.SerializeObject(Matching));
    }

    public void InviteFriend(){
        var lobby = NetworkHandler.Instance;
        if(!lobby.InLobby){
            return;
        }
        SDK.Matchmaking.OpenGameInviteOverlay(lobby.NowLobby.Id);
    }

    private void AddInfo(){
        var team = Instantiate(TeamInfoPrefab);
        Teams.Add(team);
        team.transform.SetParent(Container, false);
    }

    /// <summary>
    /// The roster is capped at 10 entries.
    /// </summary>
    public void AddBot(){
        if(TotalCount == 10){
            return;
        }

        // The next ID is one above the last bot, e.g. [1, 2, 3] gives 4. After bot 3 is removed,
        // ID 3 can be reused because its keys were deleted.
        var id = BotID.Count == 0 ? 1 : BotID[BotID.Count - 1] + 1;

        BotID.Add(id);
        var lobby = NetworkHandler.Instance;

        // The integer Range excludes its upper bound, so symbols run from 1 to Count−1. The loop
        // redraws until no member's TeamSymbol and no bot's symbol equals the drawn value.
        var symbol = UnityEngine.Random.Range(1, LogoConfig.Symbol.Count);
        while(lobby.NowLobby.Members.Any(m => lobby.NowLobby.GetMemberData(m, "TeamSymbol") == symbol.ToString()) || BotID.Any(b => lobby.NowLobby.GetData($"Bot{b}Symbol") == symbol.ToString())){
            symbol = UnityEngine.Random.Range(1, LogoConfig.Symbol.Count);
        }

        var team = Store.Global.Config.FindTeamNameBySymbol(symbol);

        lobby.NowLobby.SetData("BotID", JsonConvert.SerializeObject(BotID));
        lobby.NowLobby.SetData($"Bot{id}Symbol", $"{symbol}");
        lobby.NowLobby.SetData($"Bot{id}Name", I18n.Info.Table.Get(team));
        
        // Human slots shrink as bots are added, e.g. 3 bots leave MaxMembers at 7.
        lobby.NowLobby.MaxMembers = 10 - BotID.Count;
    }

    public void RemoveBot(int id){
        BotID.Remove(id);

        var lobby = NetworkHandler.Instance;

        lobby.NowLobby.SetData("BotID", JsonConvert.SerializeObject(BotID));
        lobby.NowLobby.DeleteData($"Bot{id}Symbol");
        lobby.NowLobby.DeleteData($"Bot{id}Name");

        lobby.NowLobby.MaxMembers = 10 - BotID.Count;
    }

    /// <summary>
    /// Non-owners take BotID from lobby data. The row list is then sized to TotalCount, members
    /// fill rows from 0 in lobby order, and bots follow at row + i.
    /// </summary>
    private void UpdateNewGame(){
        var lobby = NetworkHandler.Instance;

        if(!lobby.IsLobbyOwner){
            BotID = JsonConvert.DeserializeObject<List<int>>(lobby.NowLobby.GetData("BotID"));
        }

        var isLeague = lobby.NowLobby.GetData("GameType") == "League" ? 1 : 0;

        while(Teams.Count < TotalCount){
            AddInfo();
        }
        while(Teams.Count > TotalCount){
            Destroy(Teams[Teams.Count - 1]);
            Teams.RemoveAt(Teams.Count - 1);
        }

        int row = 0;
        foreach(var member in lobby.NowLobby.Members){
            Teams[row].GetComponent<LobbyTeamInfo>().UpdateData(SelectPopup, lobby.NowLobby, member);
            row ++;
        }

        for(int i = 0; i < BotID.Count; i ++){
            
            var symbol = int.Parse(lobby.NowLobby.GetData($"Bot{BotID[i]}Symbol"));
            var team = lobby.NowLobby.GetData($"Bot{BotID[i]}Name");
            // Adds rows on demand in case the members and bots exceed TotalCount.
            while(row + i >= Teams.Count){
                AddInfo();
            }
            Teams[row + i].GetComponent<LobbyTeamInfo>().UpdateBot(this, BotID[i], LogoConfig.Symbol[symbol], team);
        }

        // Moves the empty slot after all rows, so the add-bot slot stays at the end as rows are
        // added.
        if(EmptyInstance){
            EmptyInstance.transform.SetAsLastSibling();
        }

        // The empty add-bot slot exists only for the owner of a league lobby under 10 entries. It
        // is removed once the lobby reaches 10 or is no longer a league.
        if(TotalCount < 10 && isLeague > 0 && !EmptyInstance && lobby.IsLobbyOwner){
            EmptyInstance = Instantiate(EmptyPrefab);
            EmptyInstance.transform.SetParent(Container, false);
            EmptyInstance.GetComponent<LobbyTeamInfo>().UpdateEmpty(this);
        }
        if(EmptyInstance){
            if(isLeague == 0 || TotalCount == 10){
                Destroy(EmptyInstance);
                EmptyInstance = null;
            }
        }
    }

    /// <summary>
    /// Shows one row per stored team in store order. A team in Matching shows its member. An
    /// unclaimed team shows as a bot numbered 1, 2, … in order of the unclaimed teams.
    /// </summary>
    private void UpdateLoadGame(){
        var lobby = NetworkHandler.Instance;
        var teams = Store.Global.GetAll<TeamInfo>();

        if(!lobby.IsLobbyOwner){
            Matching = JsonConvert.DeserializeObject<TeamMatchingData>(lobby.NowLobby.GetData("Matching"));
        }
        while(Teams.Count < TotalCount){
            AddInfo();
        }

        int id = 1;
        for(int i = 0; i < teams.Count; i ++){
            if(Matching.Matching.ContainsKey(teams[i].ID)){
                var member = SDK.Matchmaking.GetFriend(Matching.Matching[teams[i].ID]);
                Teams[i].GetComponent<LobbyTeamInfo>().UpdateData(SelectPopup, lobby.NowLobby, member, teams[i].CustomLogo, teams[i].Name);
            } else {
                Teams[i].GetComponent<LobbyTeamInfo>().UpdateBot(this, id, teams[i].CustomLogo, teams[i].Name);

                id ++;
            }
        }
    }
    GameObject EmptyInstance;
    /// <summary>
    /// Runs every frame. Losing the lobby sends the player back to the title scene, and the loading
    /// indicator shows until the first row exists.
    /// </summary>
    private void Update() {
        var lobby = NetworkHandler.Instance;
        if(!lobby.InLobby){
            SceneManager.LoadScene("TitleScene");
            return;
        }

        if(Loading){
            Loading.SetActive(Teams.Count == 0);
        }

        // SingleMatch lobbies and new leagues share the new-game layout. Every other lobby uses
        // the saved-league layout.
        if(lobby.NowLobby.GetData("GameType") == "SingleMatch" || lobby.NowLobby.GetData("IsNewGame") == "True"){
            UpdateNewGame();
        }
        else {
            UpdateLoadGame();
        }
    }
}
