/*
 * One row in the multiplayer save list. Init reads the save at its path into a separate Store and
 * shows the team, season, team count, recent players and play time. Click hands the path back to
 * LoadMultiGameUI, which either loads or deletes depending on its IsDeleteState. LateUpdate keeps
 * the buttons in step with that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LoadMultiGameSlot : MonoBehaviour
{
    public Config Config;
    public Image Logo;
    public Text Name;
    public Text Season;
    public Text TeamCount;
    public Text LastPlayers;
    public I18nLabel Playing;
    public GameObject Action;
    public GameObject Delete;
    public GameObject Load;

    LoadMultiGameUI UI;
    string Path;
    bool IsAuto;
    public void Click()
    {
        if (UI.IsDeleteState)
        {
            TryDelete();
            return;
        }

        TryLoad();
    }

    void TryDelete()
    {
        UI.DeleteSlot(Path);
    }

    void TryLoad()
    {
        UI.LoadSlot(Path);
    }

    public void Init(LoadMultiGameUI ui, string path, bool isAuto)
    {
        IsAuto = isAuto;
        UI = ui;
        Path = path;
        
        Store store = new Store(Store.Read(path), new UnityRandom());
        // Uses the team last played by the current matchmaking id, or else team 0.
        TeamInfo team = store.QuerySingle<TeamInfo>(t => t.LastPlayer == SDK.Matchmaking.Id) ?? store.Get<TeamInfo>(0);

        Logo.sprite = team.Logo;
        Name.text = team.Name;
        Season.text = $"{store.Get<TodayData>(0).Time.Season}";
        TeamCount.text = $"{store.Count<TeamInfo>()}";
        // Lists the players of every team that has a LastPlayer set, joined with "/".
        List<string> names = store.Query<TeamInfo>(t => t.LastPlayer.HasValue)
            .Select(t => t.SteamName).ToList();
        string list = string.Join("/", names);
        // Long lists are cut to 40 characters plus "...", so 45 characters become the first 40
        // followed by "...".
        if (list.Length > 40)
            list = list.Substring(0, 40) + "...";
        LastPlayers.text = list;
        // Seconds become whole hours and minutes; for example 7384 gives hour 2 and minute 3.
        Playing.SetBuildParam(new Dictionary<string, string>()
        {
            {"hour", $"{store.Data.PlayTimeSecond / 3600}"}, 
            {"minute", $"{store.Data.PlayTimeSecond % 3600 / 60}"}, 
        });
        
        Load.SetActive(!UI.IsDeleteState);
        Delete.SetActive(UI.IsDeleteState);
        // Hidden only for an auto save while delete mode is on.
        Action.SetActive(!IsAuto || (IsAuto && !UI.IsDeleteState));
    }
    
    void LateUpdate()
    {
        // Repeated every frame because ToggleState can flip delete mode while this row exists.
        Load.SetActive(!UI.IsDeleteState);
        Delete.SetActive(UI.IsDeleteState);
        Action.SetActive(!IsAuto || (IsAuto && !UI.IsDeleteState));

        if (InputHandler.IsPad)
        {
            // With a pad, focus returns to the list when nothing is focused or the focused object
            // is inactive.
            if (!InputHandler.Focused || !InputHandler.Focused.activeInHierarchy)
            {
                UI.GetComponent<UIElement>().TriggerFocus();
            }
        }
    }
}
