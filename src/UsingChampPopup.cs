/*
 * Popup where the lobby owner chooses which champions a game allows and guests view that choice.
 * The choice lives in Data, which is shared with the lobby as JSON under UsingChamp when Init runs
 * for the owner and when the owner closes the popup. Data can also be saved to or loaded from a
 * local file. Guests rebuild Data from lobby data each time the popup opens. A minimum champion
 * count, MinNeed, drives the warning, the count color and whether the owner may close.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SFB;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;

public class UsingChampPopup : Ver2.PopupWindow
{
    public Config Config;
    public UILayoutConfig LayoutConfig;
    public List<Button> TagButtons;
    public InputHandler Input;
    public UIList View;
    public I18nLabel State;
    public Text NameLabel;
    public GameObject Warn;
    public Button CloseButton;
    public LeagueDetail Detail;
    public GameObject Buttons;
    public GameObject SlotPrefab;

    /// <summary>
    /// Category shown in the slot list; LB and RB cycle it, and ChangeCategory sets it.
    /// </summary>
    ChampionCategory NowCategory = ChampionCategory.Total;

    /// <summary>
    /// Limits file loading to primitives, strings, arrays of allowed types, generic collections
    /// from System.Collections.Generic whose type arguments are all allowed, and non-delegate types
    /// from the assembly that defines UsingChampData. Example: List&lt;int&gt; passes, but
    /// Dictionary&lt;string, System.Action&gt; fails because System.Action meets none of the rules.
    /// </summary>
    class UsingChampDataBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            var type = System.Type.GetType(typeName + ", " + assemblyName);
            if (type != null && IsAllowed(type))
                return type;
            throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
        }

        static bool IsAllowed(System.Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsPrimitive || type == typeof(string))
                return true;
            if (type.Assembly == typeof(UsingChampData).Assembly)
                return !typeof(System.Delegate).IsAssignableFrom(type);
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
                return type.GetGenericArguments().All(IsAllowed);
            return false;
        }
    }

    public UsingChampData Data;

    void Start()
    {
        // Each shortcut acts only while this popup's CanvasGroup is on top of the focus stack.
        Input.BindButton(ButtonType.B, h => FocusStack.Top == GetComponent<CanvasGroup>(), Close);
        Input.BindButton(ButtonType.ESC, h => FocusStack.Top == GetComponent<CanvasGroup>(), Close);

        Input.BindButton(ButtonType.LB, h => FocusStack.Top == GetComponent<CanvasGroup>(), OnLB);
        Input.BindButton(ButtonType.RB, h => FocusStack.Top == GetComponent<CanvasGroup>(), OnRB);


        UpdateDesc();
        UpdateNameLabel();
    }

    private void Update()
    {
        // Guests can always close; the owner can close only once at least MinNeed champions are
        // chosen.
        CloseButton.interactable = !NetworkHandler.Instance.IsLobbyOwner || !(Data.Champions.Count < MinNeed);
    }

    public void Save()
    {
        var path = StandaloneFileBrowser.SaveFilePanel("Save File", "", "custom", "tfmuc");
        // An empty path means the dialog was cancelled.
        if (path == "")
        {
            return;
        }
        using (var file = System.IO.File.OpenWrite(path))
        {
            // FileName is set before serializing, so the saved file carries its own name.
            Data.FileName = System.IO.Path.GetFileNameWithoutExtension(path);
            (new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter())
                .Serialize(file, Data);
        }
        UpdateNameLabel();
    }
    public void Load()
    {
        var path = StandaloneFileBrowser.OpenFilePanel("Load File", "", "tfmuc", false);
        // An empty array means nothing was selected.
        if (path.Length == 0)
        {
            return;
        }
        using (var file = System.IO.File.OpenRead(path[0]))
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new GameTypeBinder() };
            bf.Binder = new UsingChampDataBinder();
            Data = (UsingChampData)bf.Deserialize(file);
            // The stored name is replaced by the name of the file actually opened.
            Data.FileName = System.IO.Path.GetFileNameWithoutExtension(path[0]);
        }
        UpdateNameLabel();
        UpdateDesc();
    }

    public void Init()
    {
        // The owner starts from last season's league data when continuing a game and from a fresh
        // set otherwise; after the first run the lobby's stored JSON takes over. In every owner
        // case the result is written back to the lobby.
        if (NetworkHandler.Instance.IsLobbyOwner)
        {
            //이전 시즌 것 불러옴
            if (NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False")
            {
                Data = Store.Global.Get<MultiplayData>(0).League.UseData;
            }
            else
            {
                Data = new UsingChampData();
                Data.Init();
            }

            if (NetworkHandler.Instance.NowLobby.GetData("RunCount") != "1")
            {
                var json = NetworkHandler.Instance.NowLobby.GetData("UsingChamp");
                Data = JsonConvert.DeserializeObject<UsingChampData>(json);
            }
            NetworkHandler.Instance.NowLobby.SetData("UsingChamp", JsonConvert.SerializeObject(Data));
        }
        else
        {
            // Guests use the lobby's list only when the use type is Custom and the value is
            // non-empty; otherwise they show a fresh default set.
            if (NetworkHandler.Instance.NowLobby.GetData("ChampionUseType") == "Custom")
            {
                var json = NetworkHandler.Instance.NowLobby.GetData("UsingChamp");
                if (json == "")
                {
                    Data = new UsingChampData();
                    Data.Init();
                }
                else
                {
                    Data = JsonConvert.DeserializeObject<UsingChampData>(json);
                }
            }
            else
            {
                Data = new UsingChampData();
                Data.Init();
            }
        }
        UpdateDesc();
    }

    private void UpdateNameLabel()
    {
        if (Data.FileName == null)
        {
            NameLabel.text = "[Custom Setting]";
        }
        else
        {
            NameLabel.text = Data.FileName;
        }
    }

    public void ToggleUse(int id)
    {
        // Only the owner of a new game can change the selection.
        if (!NetworkHandler.Instance.IsLobbyOwner || NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False")
            return;

        Data.Toggle(id);
        UpdateDesc();
    }

    /// <summary>
    /// Example: PlayerCount "4" with ban-pick on returns that mode's minimum for 4 players; with
    /// ban-pick off, or with a PlayerCount that does not parse, it returns 12.
    /// </summary>
    int MinNeed
    {
        get
        {
            if (int.TryParse(NetworkHandler.Instance.NowLobby.GetData("PlayerCount"), out var n))
            {
                if (Detail.BanpickData.Mode != BanpickMode.Off)
                {
                    return Detail.BanpickData.MinimumChampionCount(n);
                }
                else
                {
                    return 12;
                }
            }
            else
            {
                return 12;
            }
        }
    }

    void UpdateDesc()
    {
        // The chosen count turns WarnRed below MinNeed and is White otherwise.
        var color = ColorUtility.ToHtmlStringRGB(LayoutConfig.GetColor(Data.Champions.Count < MinNeed ? "WarnRed" : "White"));

        // now is the chosen count and count is the total number of champions in the config; c1 to
        // c5 are the chosen counts per category, in Melee, Ranger, Magic, Priest, Assassin order.
        State.SetBuildParam(new Dictionary<string, string>
        {
            { "now", string.Format("<color=#{0}>{1}</color>", color, Data.Champions.Count) },
            { "count", string.Format("{0}", Config.Game.Champions.Count)},
            { "c1", string.Format("{0}", Data.GetCount(ChampionCategory.Melee))},
            { "c2", string.Format("{0}", Data.GetCount(ChampionCategory.Ranger))},
            { "c3", string.Format("{0}", Data.GetCount(ChampionCategory.Magic))},
            { "c4", string.Format("{0}", Data.GetCount(ChampionCategory.Priest))},
            { "c5", string.Format("{0}", Data.GetCount(ChampionCategory.Assassin))}
        });

        Warn.SetActive(Data.Champions.Count < MinNeed);
        var label = Warn.GetComponent<I18nLabel>();
        label.SetBuildParam(new Dictionary<string, string>
        {
            { "Count", MinNeed.ToString() }
        });
    }

    void OnRB()
    {
        // RB moves forward through Total, Melee, Ranger, Magic, Priest and Assassin, then wraps to
        // Total; OnLB walks the same cycle backward.
        switch (NowCategory)
        {
            case ChampionCategory.Total: NowCategory = ChampionCategory.Melee; break;
            case ChampionCategory.Melee: NowCategory = ChampionCategory.Ranger; break;
            case ChampionCategory.Ranger: NowCategory = ChampionCategory.Magic; break;
            case ChampionCategory.Magic: NowCategory = ChampionCategory.Priest; break;
            case ChampionCategory.Priest: NowCategory = ChampionCategory.Assassin; break;
            case ChampionCategory.Assassin: NowCategory = ChampionCategory.Total; break;
        }
        InitSlots(NowCategory);
        GetComponent<UIElement>().TriggerFocus();
    }

    void OnLB()
    {
        switch (NowCategory)
        {
            case ChampionCategory.Total: NowCategory = ChampionCategory.Assassin; break;
            case ChampionCategory.Melee: NowCategory = ChampionCategory.Total; break;
            case ChampionCategory.Ranger: NowCategory = ChampionCategory.Melee; break;
            case ChampionCategory.Magic: NowCategory = ChampionCategory.Ranger; break;
            case ChampionCategory.Priest: NowCategory = ChampionCategory.Magic; break;
            case ChampionCategory.Assassin: NowCategory = ChampionCategory.Priest; break;
        }
        InitSlots(NowCategory);
        GetComponent<UIElement>().TriggerFocus();
    }

    public void ChangeCategory(int category)
    {
        // The int must match a ChampionCategory value; the TagButtons switch below covers the six
        // listed ones.
        InitSlots((ChampionCategory)category);
    }

    void InitSlots(ChampionCategory category)
    {
        NowCategory = category;
        // Total shows every champion; any other category keeps only the champions of that
        // category.
        var filteredChampions = Config.Game.Champions.Where(c => NowCategory == ChampionCategory.Total || c.Category == NowCategory).ToList();
        View.Init(
            SlotPrefab,
            (obj, data) => obj.GetComponent<UsingChampSlot>().Init(this, data),
            filteredChampions);
        View.FitHeight();

        // All tags are enabled, then the one for the current category is disabled, so TagButtons
        // must hold at least six buttons in category order.
        foreach (var button in TagButtons)
        {
            button.interactable = true;
        }
        switch (NowCategory)
        {
            case ChampionCategory.Total: TagButtons[0].interactable = false; break;
            case ChampionCategory.Melee: TagButtons[1].interactable = false; break;
            case ChampionCategory.Ranger: TagButtons[2].interactable = false; break;
            case ChampionCategory.Magic: TagButtons[3].interactable = false; break;
            case ChampionCategory.Priest: TagButtons[4].interactable = false; break;
            case ChampionCategory.Assassin: TagButtons[5].interactable = false; break;
        }
    }

    protected override void OpenInternal()
    {
        // Guests reload from lobby data each time the popup opens; the owner keeps Data as edited.
        if (!NetworkHandler.Instance.IsLobbyOwner)
        {
            Init();
        }

        // The Buttons group appears only for the owner of a new game.
        Buttons.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");

        InitSlots(NowCategory);
    }

    public override void Close()
    {
        // The owner's close is refused below MinNeed; otherwise the selection is published to the
        // lobby before closing.
        if (NetworkHandler.Instance.IsLobbyOwner)
        {
            if (Data.Champions.Count < MinNeed)
                return;

            NetworkHandler.Instance.NowLobby.SetData("UsingChamp", JsonConvert.SerializeObject(Data));
        }

        base.Close();
    }
}
