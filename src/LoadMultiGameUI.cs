/*
 * Lists saved multiplayer games and either deletes one or loads it into a new league lobby. Render
 * rebuilds the list with a header row and the save files. DeleteSlot confirms through a modal
 * before removing files. LoadSlot replaces Store.Global and then CreateAsync opens a lobby and
 * switches scene. The X button flips IsDeleteState, which every slot reads to decide between
 * loading and deleting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadMultiGameUI : Ver2.PopupWindow
{
    public Config Config;
    public LoadGameHostPanel LoadHost;
    public InputHandler Input;
    public GameObject SlotPrefab;
    public GameObject CategorySlotPrefab;
    public UIList View;
    public bool IsDeleteState;
    public GameObject ToDelete;
    public GameObject ToLoad;
    bool IsLoad;
    
    public void ToggleState()
    {
        IsDeleteState = !IsDeleteState;
        ToDelete.SetActive(!IsDeleteState);
        ToLoad.SetActive(IsDeleteState);
    }

    void Start()
    {
        Input.BindButton(ButtonType.X, 0, ToggleState);
    }
    
    protected override void OpenInternal()
    {
        IsDeleteState = false;
        gameObject.SetActive(true);
        // A row counts as selected when its child Button is the EventSystem's current selection.
        View.Checker = obj => 
            obj.transform.GetComponentInChildren<Button>() && 
            obj.transform.GetComponentInChildren<Button>().gameObject == EventSystem.current.currentSelectedGameObject;
        ToDelete.SetActive(!IsDeleteState);
        ToLoad.SetActive(IsDeleteState);
        Render();
    }

    public void DeleteSlot(string path)
    {
        Modal.Init(() =>
        {
            // Removes the save, its "_backup" copy and the SDK's copy.
            FileHandler.Delete(path);
            FileHandler.Delete(path + "_backup");
            SDK.Instance.DeleteFile(path);
            FocusStack.Pop(true);
            // Remembers the selected row before Render rebuilds the list.
            int idx = View.SelectedIndex;
            Render();

            if (InputHandler.IsPad)
            {
                // If the deleted row was the last one, the index steps back by one; for example
                // index 4 in a list that now has 4 rows becomes 3. A negative index sends focus to
                // the panel instead.
                if (View.Data.Count <= idx)
                    idx -= 1;
                if (idx < 0)
                    GetComponent<UIElement>().TriggerFocus();
                else
                    InputHandler.Focused = View.Get(idx);
            }
        }, "save.modal.delete", null, "common.yes", null, "common.cancel", null);
    }

    public void LoadSlot(string path)
    {
        // IsLoad is reset only when lobby creation fails, so one load runs at a time and a failed
        // one can be tried again.
        if (IsLoad) return;
        IsLoad = true;
        // Store.Global holds the loaded save before the lobby exists, and the lobby is sized from
        // its team count.
        Store.Global = new Store(Config, path, RandomWrapper.Create(), true);
        CreateAsync();
    }

    bool inCreate;
    void CreateAsync()
    {
        // Stops a second lobby request while one is still pending.
        if (inCreate) 
            return;
        inCreate = true;
        IAsyncTask<ILobby> task = SDK.Matchmaking.CreateLobbyAsync(Store.Global.Count<TeamInfo>());
        this.StartAsyncTaskRoutine(task, (result) =>
        {
            inCreate = false;
            // A null result means lobby creation failed; inCreate is already cleared and IsLoad is
            // cleared here, so another attempt can start.
            if (result == null)
            {
                IsLoad = false;
                return;
            }
            if (LoadHost.IsPublic)
            {
                result.SetPublic();
            }
            else
            {
                result.SetPrivate();
            }

            result.SetJoinable(true);
            result.SetData("GameType", "League");
            result.SetData("Title", LoadHost.Title.text);
            // BalanceChampPopup.Init reads IsNewGame "False" as a continued league and RunCount
            // "1" as the first run, so the host starts from the save's BalanceData.
            result.SetData("IsNewGame", "False");
            result.SetData("RunCount", "1");

            SceneManager.LoadScene("LeagueLobbyScene");
        });
    }
    
    void Render()
    {
        View.Clear();
        
        // Row 0 is a header from CategorySlotPrefab; save rows follow it.
        View.AddDown<int>(CategorySlotPrefab, (obj, data) =>
        {
            
        }, 0);
        // Only names that end in ".mtfm" are kept. Sorting and then reversing lists them in
        // descending name order.
        List<string> paths = FileHandler.GetFiles("*.mtfm").Select(p => Path.GetFileName(p)).Where(p => p.EndsWith(".mtfm")).ToList();
        paths.Sort();
        paths.Reverse();
        View.AddDownRange(SlotPrefab, (obj, data) =>
        {
            // Rows made here are never marked as auto saves.
            obj.GetComponent<LoadMultiGameSlot>().Init(this, data, false);
        }, paths);
    }
}
