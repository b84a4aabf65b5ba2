/*
 * Drives the lobby browser. It fetches lobby listings filtered by one toggle, fills a list with
 * one LobbyRoom row per lobby and shows the chosen lobby's settings as LobbyRoomInfo key/value
 * rows. Each toggle method flips its filter, clears the other filter group, updates button focus
 * and calls Refresh. Refresh drops the rows and the selection and starts a new request, and
 * results from an older request are discarded. Select fills the detail pane, and Join joins the
 * selected lobby and loads the scene for its game type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LobbyList : MonoBehaviour {
    /// <summary>
    /// Filter codes, where 0 in Mode or League means no filter. Mode and League are separate
    /// fields, so SingleDraft and LeagueNew may share the value 1 without clashing.
    /// </summary>
    private static class Query {

        public const int SingleDraft = 1;
        public const int SingleEqual = 2;

        public const int LeagueNew = 1;
        public const int LeagueSave = 2;
    }

    public Transform RoomList;
    public GameObject RoomSlot;

    public int Mode;
    public int League;
    
    public UIHover DraftButton;
    public UIHover EqualButton;

    public UIHover NewButton;
    public UIHover SaveButton;

    public Text SelectedTitle;
    public Transform SelectedInfo;
    public GameObject SelectedInfoSlot;
    public GameObject EmptyInfo;

    private bool IsSelected = false;
    private ILobby SelectedLobby;
    /// <summary>
    /// The newest request Refresh started. Callbacks compare their own task against it so that only
    /// the latest response fills the list.
    /// </summary>
    private IAsyncTask<List<ILobby>> LastRequest;

    /// <summary>
    /// Compares by Id rather than by reference, because each Refresh produces new lobby objects for
    /// the same rooms. LobbyRoom calls this every frame to set its focus.
    /// </summary>
    public bool IsSelectedLobby(ILobby lobby){
        if(!IsSelected){
            return false;
        }
        return SelectedLobby.Id == lobby.Id;
    }

    /// <summary>
    /// Toggle: pressing Draft while Draft is active resets Mode to 0 (no filter). Otherwise it
    /// switches to Draft. League is always cleared, so the two filter groups are never active
    /// together through these methods.
    /// </summary>
    public void QueryDraft(){
        League = 0;
        if(Mode == Query.SingleDraft){
            Mode = 0;
        } else {
            Mode = Query.SingleDraft;
        }
        SetButtonFocus();
        Refresh();
    }

    public void QueryEqual(){
        League = 0;
        if(Mode == Query.SingleEqual){
            Mode = 0;
        } else {
            Mode = Query.SingleEqual;
        }
        SetButtonFocus();
        Refresh();
    }

    public void QueryNew(){
        Mode = 0;
        if(League == Query.LeagueNew){
            League = 0;
        } else {
            League = Query.LeagueNew;
        }
        SetButtonFocus();
        Refresh();
    }

    public void QuerySave(){
        Mode = 0;
        if(League == Query.LeagueSave){
            League = 0;
        } else {
            League = Query.LeagueSave;
        }
        SetButtonFocus();
        Refresh();
    }

    /// <summary>
    /// Focus comes from the current codes rather than from the button pressed, so turning a filter
    /// off also clears its highlight.
    /// </summary>
    private void SetButtonFocus(){
        DraftButton.Focused = Mode == Query.SingleDraft;
        EqualButton.Focused = Mode == Query.SingleEqual;

        NewButton.Focused = League == Query.LeagueNew;
        SaveButton.Focused = League == Query.LeagueSave;
    }

    public void Start(){
        Refresh();
    }

    /// <summary>
    /// Clears both panels and the selection before querying, so a lobby that disappears from the
    /// new results can't stay selected.
    /// </summary>
    public void Refresh(){
        ObjectPool.ClearChild(RoomList);
        ObjectPool.ClearChild(SelectedInfo);
        IsSelected = false;
        SelectedTitle.text = "";
        EmptyInfo.SetActive(true);

        var query = SDK.Matchmaking.LobbyList;
        // Adds at most one pair of key/value filters, because the Query methods keep only one of
        // Mode and League nonzero. With both at 0 the query is left unfiltered.
        if(Mode != 0 || League != 0){
            if(Mode == Query.SingleDraft){
                query = query.WithKeyValue("GameType", "SingleMatch").WithKeyValue("AthleteType", "Draft");
            }
            if(Mode == Query.SingleEqual){
                query = query.WithKeyValue("GameType", "SingleMatch").WithKeyValue("AthleteType", "Equal");
            }
            if(League == Query.LeagueNew){
                query = query.WithKeyValue("GameType", "League").WithKeyValue("IsNewGame", "True");
            }
            if(League == Query.LeagueSave){
                query = query.WithKeyValue("GameType", "League").WithKeyValue("IsNewGame", "False");
            }
        }
        var task = query.RequestAsync();
        LastRequest = task;

        this.StartAsyncTaskRoutine(task, (data) => {
            // A null result (failed request) leaves the list empty rather than throwing; a request
            // overtaken by a later Refresh adds nothing.
            if(data == null || task != LastRequest){
                return;
            }
            foreach(var lobby in data){
                var room = Instantiate(RoomSlot);
                room.GetComponent<LobbyRoom>().Init(this, lobby);
                room.transform.SetParent(RoomList, false);
            }
        });
    }

    /// <summary>
    /// Clears the detail pane before adding rows, so selecting another lobby replaces its rows
    /// rather than appending to them.
    /// </summary>
    public void Select(ILobby lobby){
        IsSelected = true;
        SelectedLobby = lobby;
        SelectedTitle.text = lobby.GetData("Title");
        EmptyInfo.SetActive(false);

        ObjectPool.ClearChild(SelectedInfo);

        foreach(var data in BuildInfo(lobby)){
            var info = Instantiate(SelectedInfoSlot);
            info.GetComponent<LobbyRoomInfo>().Init(data);
            info.transform.SetParent(SelectedInfo, false);
        }
    }

    /// <summary>
    /// Builds (label, value) pairs in display order from the lobby's string data. Labels come from
    /// the I18n table, and values are chosen from the raw strings.
    /// </summary>
    private List<(string, string)> BuildInfo(ILobby lobby){
        var list = new List<(string, string)>();

        var table = I18n.Info.Table;

        var useType = lobby.GetData("ChampionUseType");
        var champs = lobby.GetData("UsingChamp");
        // A missing UsingChamp entry yields an empty UsingChampData, so the count shown is that of
        // an empty object.
        var useData = champs == null ? new UsingChampData() : JsonConvert.DeserializeObject<UsingChampData>(champs);

        var balance = lobby.GetData("ChampionBalanceType");
        var playerCount = lobby.GetData("PlayerCount");

        // member count info

        var countName = table.Get("multiplayer.1v1.member.title");

        // PlayerCount is shown on both sides, e.g. "1" gives "1vs1".
        list.Add((countName, $"{playerCount}vs{playerCount}"));

        // using champ info

        var useTypeName = table.Get("multiplayer.1v1.champion_use.title");
        // A ChampionUseType of "Total" shows the total label. Any other value shows the number of
        // champions in UsingChamp, e.g. 12.
        var useTypeString = useType == "Total" ? table.Get("multiplayer.1v1.champion_use.total") : new I18nString("multiplayer.lobby.info.count", table).Build(new Dictionary<string, string>{ { "count", $"{useData.Champions.Count}" } });

        list.Add((useTypeName, useTypeString));
        
        // champ power info

        var balanceName = table.Get("multiplayer.1v1.champion_balance.title");
        // Only "Base" gets the base label. Any other value, including a missing one, reads as
        // customize.
        var balanceValue = table.Get(balance == "Base" ? "multiplayer.lobby.info.base" : "multiplayer.lobby.info.customize");

        list.Add((balanceName, balanceValue));

        if(lobby.GetData("GameType") == "SingleMatch"){
            var win = lobby.GetData("NeedWin");
            var athlete = lobby.GetData("AthleteType");

            var winName = table.Get("multiplayer.1v1.win.title");
            // A NeedWin of "2" picks the bo3 label. Every other value, including missing, picks
            // bo5.
            var winValue = table.Get(win == "2" ? "multiplayer.1v1.win.bo3" : "multiplayer.1v1.win.bo5");

            list.Add((winName, winValue));

            var athleteTypeName = table.Get("multiplayer.1v1.athlete.title");
            var athleteTypeValue = table.Get(athlete == "Draft" ? "multiplayer.1v1.athlete.draft" : "multiplayer.1v1.athlete.equal");

            list.Add((athleteTypeName, athleteTypeValue));
        } else {
            var round = lobby.GetData("Round");
            var playoff = lobby.GetData("Playoff");

            var playoffName = table.Get("multiplayer.league.playoff.title");
            // The Playoff value is lowercased and becomes part of the table key.
            var playoffValue = table.Get($"multiplayer.league.playoff.{playoff.ToEnLower()}");

            list.Add((playoffName, playoffValue));

            var bot = JsonConvert.DeserializeObject<List<int>>(lobby.GetData("BotID"));

            // Counts humans plus bots as the league's participants.
            var count = lobby.MemberCount + bot.Count;

            // Round times (participants − 1). For example, Round "2" with 4 members and 2 bots
            // gives 2 × 5 = 10.
            var roundValue = $"{int.Parse(round) * (count - 1)}";
            var roundName = table.Get("multiplayer.league.round.title");
            var roundTotal = new I18nString("multiplayer.league.round.value", table).Build(new Dictionary<string, string>{ { "match", round }, { "round", $"{roundValue}" } });
            
            list.Add((roundName, roundTotal));
        }

        return list;
    }

    /// <summary>
    /// Does nothing without a selection. A failed join keeps the player in the browser, and a
    /// successful one picks the scene from the lobby's GameType.
    /// </summary>
    public void Join(){
        if(!IsSelected){
            return;
        }
        var task = SelectedLobby.Join();
        this.StartAsyncTaskRoutine(task, (result) => {
            if(!result){
                return;
            }
            if(SelectedLobby.GetData("GameType") == "SingleMatch"){
                SceneManager.LoadScene("SingleMatchLobbyScene");
            }  else {
                SceneManager.LoadScene("LeagueLobbyScene");
            }
        });
    }

    public void Quit(){
        SceneManager.LoadScene("TitleScene");
    }
}
