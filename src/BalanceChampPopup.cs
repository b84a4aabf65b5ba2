/*
 * Edits per-champion stat adjustments for a multiplayer lobby and shares them through lobby data.
 * Init picks the starting BalanceChampData: a league save, a fresh default, or the Base64 string
 * stored under "BalanceChamp". The Change, Left and Right handlers write each edit into that
 * champion's PatchData as a difference from its base ChampionInfo value. Every edit then re-inits
 * the host view, the guest view and the matching list slot. InitSlots rebuilds the slot list for
 * NowCategory, limited to champions that Using marks as used. Close writes Data back to the lobby.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Samoyed.UI;
using SFB;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BalanceChampPopup : Ver2.PopupWindow
{
    public Config Config;
    public UsingChampPopup Using;
    public UILayoutConfig LayoutConfig;
    public List<Button> TagButtons;
    public InputHandler Input;
    public UIList View;
    public Text NameLabel;
    public I18nLabel ChampName;
    public ViewChampStat Default;
    public ViewChampStat GuestStat;
    public ViewChampStat HostStat;
    public GameObject Buttons;
    public GameObject SlotPrefab;
    
    /// <summary>
    /// The active filter. OnLB and OnRB change it, and InitSlots applies it to the list and the tag
    /// buttons.
    /// </summary>
    ChampionCategory NowCategory;

    
    /// <summary>
    /// The working set of patches. Init and Load replace it as a whole.
    /// </summary>
    public BalanceChampData Data;
    /// <summary>
    /// The champion shown in the stat views. Each BalanceChampSlot compares its name against this
    /// every frame to set its highlight.
    /// </summary>
    public string Selected;
    
    void Start()
    {
        // Each binding fires only while this popup's CanvasGroup is on top of FocusStack.
        Input.BindButton(ButtonType.B, h => FocusStack.Top == GetComponent<CanvasGroup>(), Close);
        Input.BindButton(ButtonType.ESC, h => FocusStack.Top == GetComponent<CanvasGroup>(), Close);
        Input.BindButton(ButtonType.LB, h => FocusStack.Top == GetComponent<CanvasGroup>(), OnLB);
        Input.BindButton(ButtonType.RB, h => FocusStack.Top == GetComponent<CanvasGroup>(), OnRB);
        // Needs Data to hold at least one champion by the time Start runs.
        SelectChamp(Data.Champions[0].Name);
        UpdateNameLabel();
    }

    public void Save()
    {
        var path = StandaloneFileBrowser.SaveFilePanel("Save File", "", "custom", "tfmbc");
        // An empty path means the save dialog was cancelled.
        if (path == "")
            return;

        using (StreamWriter writer = File.CreateText(path))
        {
            // For example, a file saved as "custom.tfmbc" stores "custom", which UpdateNameLabel
            // then shows.
            Data.FileName = Path.GetFileNameWithoutExtension(path);
            writer.Write(JsonConvert.SerializeObject(Data));
        }
        
        UpdateNameLabel();
    }

    public void Load()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Load File", "", "tfmbc", false);
        if (paths.Length == 0)
            return;
        
        Data = JsonConvert.DeserializeObject<BalanceChampData>(File.ReadAllText(paths[0]));
        // The name comes from the chosen path and overwrites any FileName in the file's JSON.
        Data.FileName = Path.GetFileNameWithoutExtension(paths[0]);

        var info = Config.Game.GetChampionByName(Selected);
        
        // Default always gets an empty patch, so it shows base stats. The other two views show the
        // loaded patch for the champion that is still selected.
        Default.Init(info, new PatchData(Selected));
        GuestStat.Init(info, Data.GetData(Selected));
        HostStat.Init(info, Data.GetData(Selected));
        InitSlots(NowCategory);
        UpdateNameLabel();
    }

    /// <summary>
    /// Refreshes the name and the three stat views, but not the slot list.
    /// </summary>
    public void SelectChamp(string name)
    {
        Selected = name;
        var info = Config.Game.GetChampionByName(Selected);
        ChampName.text = info.NameKey;
        Default.Init(info, new PatchData(name));
        GuestStat.Init(info, Data.GetData(name));
        HostStat.Init(info, Data.GetData(name));
    }

    public void Init()
    {
        if (NetworkHandler.Instance.IsLobbyOwner)
        {
            // A continued league (IsNewGame "False") uses the saved BalanceData. Anything else
            // starts from defaults built from Config.
            if (NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False")
            {
                Data =  Store.Global.Get<MultiplayData>(0).League.BalanceData;
            }
            else
            {
                Data = new BalanceChampData();
                Data.Init();
            }

            // Whenever RunCount isn't "1", the set already stored in the lobby replaces the choice
            // above.
            if (NetworkHandler.Instance.NowLobby.GetData("RunCount") != "1")
            {
                string ownerSend = NetworkHandler.Instance.NowLobby.GetData("BalanceChamp");
                Data = BalanceChampData.FromBase64(ownerSend);
            }
            // The host publishes its result so that guests' Init can read it.
            NetworkHandler.Instance.NowLobby.SetData("BalanceChamp", BalanceChampData.ToBase64(Data));
        }
        else
        {
            string ownerSend = NetworkHandler.Instance.NowLobby.GetData("BalanceChamp");
            // Guests only read. An empty lobby value falls back to default data.
            if (ownerSend == "")
            {
                Data = new BalanceChampData();
                Data.Init();
            }
            else
            {
                Data = BalanceChampData.FromBase64(ownerSend);
            }
        }
        UpdateNameLabel();
    }

    void UpdateNameLabel()
    {
        // Data built by BalanceChampData.Init has no FileName, so the placeholder stays until Save
        // or Load sets one.
        if (Data.FileName == null)
        {
            NameLabel.text = "[Custom Setting]";
            return;
        }
        
        NameLabel.text = Data.FileName;
    }

    public void InitChampion()
    {
        // Resets only the selected champion's patch to defaults. Default shows base stats anyway,
        // so it isn't refreshed.
        Data.InitData(Selected);
        var info = Config.Game.GetChampionByName(Selected);
        var patch = Data.GetData(Selected);
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        // Only the slot for Selected is refreshed. If the current category doesn't list it, the
        // null check skips the update.
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }

    public void ChangeAttack()
    {
        // Typed text is scaled by 10 and clamped to 10..9990; for example "25" becomes 250.
        // int.Parse throws on text that isn't a whole number.
        int value = Mathf.Clamp(int.Parse(HostStat.AttackInput.text) * 10, 10, 9990); // NOTE : 지금은 .5 이하로는 들어가지 않음
        var info = Config.Game.GetChampionByName(Selected);
        var patch = Data.GetData(Selected);

        // Only the larger of the two base stats is patched, and a tie patches Magic. For example,
        // base Attack 200 against Magic 100 with input 250 gives patch.Attack = 50.
        if (info.Attack > info.Magic)
        {
            patch.Attack = value - info.Attack;
        }
        else
        {
            patch.Magic = value - info.Magic;
        }
        
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }

    public void LeftAttackSpeed()
    {
        var info = Config.Game.GetChampionByName(Selected);
        Action action = info.GetAction("BaseAttack");
        // Champions without a plain BaseAttack action fall back to the first action inside their
        // ActionSwitch.
        if (!action)
        {
            action = info.GetAction<ActionSwitch>("BaseAttack").Actions[0];
        }
        var patch = Data.GetData(Selected);

        // The total EndFrame + Delay + AttackSpeed may grow only while it is below 50, so it stops
        // at 50; for example 49 goes to 50 and then no further.
        if (action.EndFrame + action.Delay + patch.AttackSpeed >= 50)
        {
            return;
        }
        patch.AttackSpeed++;
        
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }
    
    public void RightAttackSpeed()
    {
        var info = Config.Game.GetChampionByName(Selected);
        Action action = info.GetAction("BaseAttack");
        if (!action)
        {
            action = info.GetAction<ActionSwitch>("BaseAttack").Actions[0];
        }
        var patch = Data.GetData(Selected);

        // Decrements are allowed while the total is 5 or more, so its lowest value is 4; for
        // example 5 goes to 4 and then stops.
        if (action.EndFrame + action.Delay + patch.AttackSpeed < 5)
        {
            return;
        }
        patch.AttackSpeed--;
        
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }

    public void ChangeDefence()
    {
        // Unlike attack and HP, this has no ×10 scaling. For example, input 40 with base Defence
        // 30 stores 10.
        int value = Mathf.Clamp(int.Parse(HostStat.DefenceInput.text), 0, 999); // NOTE : 지금은 .5 이하로는 들어가지 않음
        var info = Config.Game.GetChampionByName(Selected);
        var patch = Data.GetData(Selected);

        patch.Defence = value - info.Defence;
        
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }

    
    public void ChangeHp()
    {
        // Scaled by 10 with a floor of 100, so input 5 becomes 50 and is then raised to 100.
        int value = Mathf.Clamp(int.Parse(HostStat.HpInput.text) * 10, 100, 9990); // NOTE : 지금은 .5 이하로는 들어가지 않음
        var info = Config.Game.GetChampionByName(Selected);
        var patch = Data.GetData(Selected);
        
        patch.MaxHp = value - info.MaxHp;
        
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }

    public void LeftSkillCool()
    {
        var info = Config.Game.GetChampionByName(Selected);
        var patch = Data.GetData(Selected);

        Action action = info.GetAction("Skill");
        // A champion with no Skill action keeps its SkillCool unchanged.
        if (action == null)
            return;


        // Decrements stop once Delay + SkillCool would fall below 1, so the total never drops
        // under 1.
        if (action.Delay + patch.SkillCool < 2)
        {
            return;
        }
        patch.SkillCool--;
        
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }
    
    public void RightSkillCool()
    {
        var info = Config.Game.GetChampionByName(Selected);
        var patch = Data.GetData(Selected);
        Action action = info.GetAction("Skill");
        if (action == null)
            return;
        
        // Increments stop once Delay + SkillCool reaches 200.
        if (action.Delay + patch.SkillCool >= 200)
        {
            return;
        }
        patch.SkillCool++;
        
        HostStat.Init(info, patch);
        GuestStat.Init(info, patch);
        View.Data.Find(obj =>
                obj.GetComponent<BalanceChampSlot>().ChampName == Selected)?.GetComponent<BalanceChampSlot>()
            .Init(this, info, patch);
    }

    /// <summary>
    /// Moves forward through Total, Melee, Ranger, Magic, Priest, Assassin and wraps back to Total;
    /// OnLB walks the same ring backwards. Either one then rebuilds the list and re-triggers focus
    /// on this popup.
    /// </summary>
    void OnRB()
    {
        switch (NowCategory)
        {
            case ChampionCategory.Total:
                NowCategory = ChampionCategory.Melee;
                break;
            case ChampionCategory.Melee:
                NowCategory = ChampionCategory.Ranger;
                break;
            case ChampionCategory.Ranger:
                NowCategory = ChampionCategory.Magic;
                break;
            case ChampionCategory.Magic:
                NowCategory = ChampionCategory.Priest;
                break;
            case ChampionCategory.Priest:
                NowCategory = ChampionCategory.Assassin;
                break;
            case ChampionCategory.Assassin:
                NowCategory = ChampionCategory.Total;
                break;
        }
        
        InitSlots(NowCategory);
        GetComponent<UIElement>().TriggerFocus();
    }

    void OnLB()
    {
        switch (NowCategory)
        {
            case ChampionCategory.Total:
                NowCategory = ChampionCategory.Assassin;
                break;
            case ChampionCategory.Melee:
                NowCategory = ChampionCategory.Total;
                break;
            case ChampionCategory.Ranger:
                NowCategory = ChampionCategory.Melee;
                break;
            case ChampionCategory.Magic:
                NowCategory = ChampionCategory.Ranger;
                break;
            case ChampionCategory.Priest:
                NowCategory = ChampionCategory.Magic;
                break;
            case ChampionCategory.Assassin:
                NowCategory = ChampionCategory.Priest;
                break;
        }
        
        InitSlots(NowCategory);
        GetComponent<UIElement>().TriggerFocus();
    }

    /// <summary>
    /// Rebuilds the list and re-selects the current champion so that the stat views show fresh
    /// patch values.
    /// </summary>
    public void RefreshSlots()
    {
        InitSlots(NowCategory);
        SelectChamp(Selected);
    }

    public void ChangeCategory(int category)
    {
        // The int is cast straight to ChampionCategory, so callers must pass that enum's numeric
        // values.
        InitSlots((ChampionCategory)category);
    }
    
    void InitSlots(ChampionCategory category)
    {
        NowCategory = category;
        // Total lists every used champion; any other category lists only the used champions in
        // that category.
        var champs = Config.Game.Champions.Where(c => (NowCategory == ChampionCategory.Total || c.Category == NowCategory) && Using.Data.IsUsed(c.Name)).ToList();

        View.UpdateData(SlotPrefab, (obj, info) =>
        {
            // Champions missing from Data get an unstored default patch from GetData, so they show
            // base values.
            obj.GetComponent<BalanceChampSlot>()
                .Init(this, info, Data.GetData(info.Name));
        }, champs, 0);
        View.FitHeight();
        // All tabs are enabled first, then the active one is disabled. TagButtons must hold six
        // buttons in the order Total, Melee, Ranger, Magic, Priest, Assassin.
        foreach(var btn in TagButtons)
        {
            btn.interactable = true;
        }

        switch (NowCategory)
        {
            case ChampionCategory.Total:
                TagButtons[0].interactable = false;
                break;
            case ChampionCategory.Melee:
                TagButtons[1].interactable = false;
                break;
            case ChampionCategory.Ranger:
                TagButtons[2].interactable = false;
                break;
            case ChampionCategory.Magic:
                TagButtons[3].interactable = false;
                break;
            case ChampionCategory.Priest:
                TagButtons[4].interactable = false;
                break;
            case ChampionCategory.Assassin:
                TagButtons[5].interactable = false;
                break;
        }
    }

    protected override void OpenInternal()
    {
        // Guests reload usage and balance data from the lobby every time the popup opens, so they
        // see what the host last published.
        if (NetworkHandler.Instance.IsLobbyOwner == false)
        {
            Using.Init();
            Init();
        }
        InitSlots(NowCategory);
        // Editing buttons and HostStat show only for the owner of a new game. Guests, and the host
        // of a continued league, get the read-only GuestStat.
        Buttons.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");
        HostStat.gameObject.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");
        GuestStat.gameObject.SetActive(!NetworkHandler.Instance.IsLobbyOwner || NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False");
        // If the selected champion is no longer in use, the first entry in Data is shown instead.
        if (!Using.Data.IsUsed(Selected))
        { 
            SelectChamp(Data.Champions[0].Name);
        }
        else
        {
            SelectChamp(Selected);
        }
    }

    public override void Close()
    {
        // Every close, by host or guest, writes the current Data into the lobby's "BalanceChamp"
        // value.
        NetworkHandler.Instance.NowLobby.SetData("BalanceChamp", BalanceChampData.ToBase64(Data));
        base.Close();
    }
}
