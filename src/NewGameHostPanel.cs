/*
 * Popup for creating a new lobby: the player picks public or private, single match or league, and
 * a title. Create then asks matchmaking for a lobby, fills in its data and loads the matching
 * lobby scene. The two choices live in private flags that default to public and single match, and
 * UpdateState mirrors them onto the hover buttons.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NewGameHostPanel : Ver2.PopupWindow
{
    public Text Title;
    public UIHover Public;
    public UIHover Private;
    public UIHover SingleMatch;
    public UIHover League;
    public Button StartButton;

    public GameObject PublicSet;
    public InputHandler Input;

    private void Start()
    {
        Input.BindButton(ButtonType.Y, h => NoInputAct(), Create);
    }

    /// <summary>
    /// Returns false while any ConsoleInputField in the active scene, including inactive ones, has
    /// focus, so typing does not trigger the Y shortcut.
    /// </summary>
    bool NoInputAct()
    {
        var roots = new System.Collections.Generic.List<GameObject>();
        SceneManager.GetActiveScene().GetRootGameObjects(roots);
        for (int i = 0; i < roots.Count; i++)
        {
            var fields = roots[i].GetComponentsInChildren<ConsoleInputField>(true);
            foreach (var f in fields)
            {
                if (f.isFocused)
                {
                    return false;
                }
            }
        }

        return true;
    }

    protected override void OpenInternal()
    {
        UpdateState();
    }

    public void SetPublic(bool isPublic)
    {
        IsPublic = isPublic;
        UpdateState();
    }

    public void SetSingleMatch(bool isSingle)
    {
        Is1v1 = isSingle;
        UpdateState();
    }

    public void Create()
    {
        // An empty title cancels without any message.
        if (Title.text.Length == 0)
        {
            return;
        }

        CreateAsync();
    }

    bool inCreate;
    void CreateAsync()
    {
        // inCreate blocks a second request while one is pending; it clears when the result
        // arrives, even on failure.
        if (inCreate)
            return;
        inCreate = true;
        // Single match lobbies hold 2 members and leagues hold 10.
        var task = SDK.Matchmaking.CreateLobbyAsync(Is1v1 ? 2 : 10);
        this.StartAsyncTaskRoutine(task, result =>
        {
            inCreate = false;
            if (result == null)
            {
                // 시스템상에러
                return;
            }
            if (IsPublic)
            {
                result.SetPublic();
            }
            else
            {
                result.SetPrivate();
            }

            result.SetJoinable(true);
            result.SetData("GameType", Is1v1 ? "SingleMatch" : "League");
            result.SetData("Title", Title.text);
            // IsNewGame "True" and RunCount "1" mark a fresh game for the lobby scene.
            result.SetData("IsNewGame", "True");
            result.SetData("RunCount", "1");

            if (Is1v1)
                SceneManager.LoadScene("SingleMatchLobbyScene");
            else
                SceneManager.LoadScene("LeagueLobbyScene");
        });
    }

    private void Update()
    {
        StartButton.interactable = Title.text.Length > 0;
        PublicSet.SetActive(SDK.Matchmaking.SupportPrivate);
    }

    void UpdateState()
    {
        StartButton.interactable = Title.text.Length > 0;
        Public.Focused = IsPublic;
        Private.Focused = !IsPublic;
        SingleMatch.Focused = Is1v1;
        League.Focused = !Is1v1;
    }

    bool IsPublic = true;
    bool Is1v1 = true;
}
