/*
 * Popup that owns the league settings every option row edits; MultiData, PlusData and BanpickData
 * expose private configs that start with defaults. The lobby owner publishes these as JSON to the
 * lobby on Close. Guests replace theirs from that lobby data when the popup opens. InitLoadGame
 * pulls saved values from Store when the owner resumes a game.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class LeagueDetail : Ver2.PopupWindow
{
    public MultiLeagueConfig MultiData { get { return this.MultiConfig; } }
    public GamePlusData PlusData { get { return this.Plus; } }
    public BanpickModeData BanpickData { get { return this.BanpickMode; } }
    public Text Desc;

    /// <summary>
    /// Marked non-serialized so Unity neither saves nor restores it; the initializer values act as
    /// the defaults.
    /// </summary>
    [System.NonSerialized]
    MultiLeagueConfig MultiConfig = new MultiLeagueConfig()
    {
        IsExpand = true,
        IsPatch = true,
        AddNewChampion = true,
        LeagueLevel = 1,
        Round = 2,
        RunPlayoff = true,
        StartGold = 500,
    };
    [System.NonSerialized]
    GamePlusData Plus = new GamePlusData()
    {
        Term = PatchTerm.Normal,
        Champion = ChampionPatchType.Random,
        Intensity = PatchIntensity.Normal,
        BanpickTime = 30,
        PlayerCount = 4,
        Difficulty = GameDifficulty.Normal
    };
    [System.NonSerialized]
    BanpickModeData BanpickMode = new BanpickModeData();

    public InputHandler Input;
    public Button ResetButton;

    private void Start() {
        Input.BindButton(ButtonType.Y, 0, Close);
    }

    public void InitLoadGame()
    {
        // Runs only for the owner of a lobby flagged as not a new game; otherwise the defaults or
        // the lobby data stay in place.
        if(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False")
        {
            Plus = Store.Global.Get<GamePlusData>(0);
            BanpickMode = Store.Global.Get<BanpickModeData>(0);
            MultiConfig = Store.Global.Get<MultiplayData>(0).League;
        }
    }

    private void Update() {
        ResetButton.interactable = NetworkHandler.Instance.IsLobbyOwner;
    }

    protected override void OpenInternal()
    {
        if(!NetworkHandler.Instance.IsLobbyOwner)
        {
            string multiJson = NetworkHandler.Instance.NowLobby.GetData("MultiConfig");
            // Each key is applied only when its data is non-null, so a missing value keeps the
            // current config.
            if(multiJson != null) { MultiConfig = JsonConvert.DeserializeObject<MultiLeagueConfig>(multiJson); }
            string plusJson = NetworkHandler.Instance.NowLobby.GetData("PlusData");
            if(plusJson != null) { Plus = JsonConvert.DeserializeObject<GamePlusData>(plusJson); }
            string banpickJson = NetworkHandler.Instance.NowLobby.GetData("BanpickMode");
            if(banpickJson != null) { BanpickMode = JsonConvert.DeserializeObject<BanpickModeData>(banpickJson); }
        }
    }

    public override void Close()
    {
        if(NetworkHandler.Instance.IsLobbyOwner)
        {
            // Because the data is published on Close, guests only get the changes after the owner
            // closes the popup and they open theirs again.
            NetworkHandler.Instance.NowLobby.SetData("MultiConfig", JsonConvert.SerializeObject(MultiData));
            NetworkHandler.Instance.NowLobby.SetData("PlusData", JsonConvert.SerializeObject(PlusData));
            NetworkHandler.Instance.NowLobby.SetData("BanpickMode", JsonConvert.SerializeObject(BanpickMode));
        }
        base.Close();
    }
}
