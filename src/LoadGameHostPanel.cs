/*
 * Panel for naming a loaded game and choosing public or private. LoadMultiGameUI reads Title and
 * IsPublic from it when it creates the lobby. The start button is enabled only while the title is
 * non-empty. The public/private choice is shown only when the matchmaking SDK supports private
 * lobbies.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class LoadGameHostPanel : Ver2.PopupWindow
{
    public Text Title;
    public UIHover Public;
    public UIHover Private;
    public Button StartButton;
    public GameObject PublicSet;
    public InputHandler Input;

    void Start()
    {
        // The Y shortcut reaches Create only when NoInputAct allows it.
        Input.BindButton(ButtonType.Y, (h) => NoInputAct(), Create);
    }
    
    /// <summary>
    /// Returns false while any ConsoleInputField in the active scene has focus, so typing a Y into
    /// a field doesn't trigger the shortcut. Inactive objects are searched too.
    /// </summary>
    bool NoInputAct()
    {
        List<GameObject> rootGameObjects = new List<GameObject>();
        SceneManager.GetActiveScene().GetRootGameObjects(rootGameObjects);
        
        for (int i = 0; i < rootGameObjects.Count; ++i)
        {
            var inputFields = rootGameObjects[i].GetComponentsInChildren<ConsoleInputField>(true);
            foreach (var input in inputFields)
            {
                if (input.isFocused)
                    return false;
            }
        }
        
        return true;
    }

    public bool IsPublic = true; // private 이면 false

    protected override void OpenInternal()
    {
        UpdateState();
    }

    public void SetPublic(bool isPublic)
    {
        IsPublic = isPublic;
        // Changing the choice refreshes both highlights so that exactly one of them looks
        // selected.
        UpdateState();
    }

    public void Create()
    {
        if (Title.text.Length == 0)
            return;
    }

    /// <summary>
    /// Re-checked every frame because the title and SDK support can change while the panel is open.
    /// </summary>
    void Update()
    {
        StartButton.interactable = (Title.text.Length > 0);
        PublicSet.SetActive(SDK.Matchmaking.SupportPrivate);
    }

    void UpdateState()
    {
        StartButton.interactable = (Title.text.Length > 0);
        Public.Focused = IsPublic;
        Private.Focused = !IsPublic;
    }
}
