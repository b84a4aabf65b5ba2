/*
 * Draws one lobby row with its title, its member count as "current/max" and a mode label key
 * picked from GameType plus AthleteType or IsNewGame. It asks LobbyList every frame whether it is
 * selected, and passes clicks back to LobbyList.Select.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyRoom : MonoBehaviour {
    public Text Title;
    public I18nLabel Mode;
    public Text Count;

    private LobbyList List;
    private ILobby Data;

    public void Init(LobbyList list, ILobby lobby){
        List = list;
        Data = lobby;

        Title.text = lobby.GetData("Title");
        Count.text = $"{lobby.MemberCount}/{lobby.MaxMembers}";

        // Any GameType other than "SingleMatch" is treated as a league. For leagues, only
        // IsNewGame "True" counts as new, and anything else shows the saved-league label.
        if(lobby.GetData("GameType") == "SingleMatch"){
            if(lobby.GetData("AthleteType") == "Draft"){
                Mode.text = "multiplayer.lobby.mode.draft";
            } else {
                Mode.text = "multiplayer.lobby.mode.equal";
            }
        } else {
            if(lobby.GetData("IsNewGame") == "True"){
                Mode.text = "multiplayer.lobby.mode.league_new";
            } else {
                Mode.text = "multiplayer.lobby.mode.league_save";
            }
        }
    }

    /// <summary>
    /// Polled every frame so that the highlight follows selection changes made by any row.
    /// </summary>
    private void Update(){
        GetComponent<UIHover>().Focused = List.IsSelectedLobby(Data);
    }

    public void Select(){
        List.Select(Data);
    }
}
