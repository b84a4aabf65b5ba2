/*
 * Runs a multiplayer lobby screen: it keeps the chat log, host and guest panels and ready state in
 * step with lobby data, and moves packets between members over peer-to-peer sessions. Start
 * subscribes to matchmaking events and OnDestroy unsubscribes them and closes the members'
 * sessions, so the two must pair. Outgoing packets are serialized, cut into chunks of at most
 * 50000 bytes and sent one by one. Update reads incoming chunks each frame, joins them in a shared
 * buffer and hands each finished message to the overridable HandleMessageFrom. IsStartGame, once
 * set, hides the host panel, shows the guest panel and locks the close button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Carries no data; a guest rejoining a continued game sends it to the owner in Start.
/// </summary>
[System.Serializable]
public class LobbyEnterPacket : TFMPacket
{

}
[System.Serializable]
public class StartGamePacket : TFMPacket { }

public class LobbyHandler : MonoBehaviour
{
    public InputHandler Input;
    public Config Config;
    public Text Title;
    public GameObject ReadyButton;
    public GameObject StartButton;

    public Button CloseButton;

    public Transform Chat;
    public ScrollRect ChatRect;
    public GameObject InfoChatPrefab;
    public GameObject SayChatPrefab;

    public GameObject HostContainer;
    public GameObject GuestContainer;

    public I18nLabel DescLabel;

    //Option Component
    public BalanceChampPopup BalancePopup;
    public UsingChampPopup UsingPopup;

    public I18nLabel GuestChampionUse;
    public I18nLabel GuestChampionBalance;
    public GameObject GuestChampionUseDetail;
    public GameObject GuestChampionBalanceDetail;

    /// <summary>
    /// Set by AddStartGameChat and read every frame by Update to switch panels and disable closing.
    /// </summary>
    protected bool IsStartGame = false;

    /// <summary>
    /// Lobby counter that is compared against each member's IsReady value, so a ready flag counts
    /// only for the current run.
    /// </summary>
    public int RunCount => int.Parse(NetworkHandler.Instance.NowLobby.GetData("RunCount"));

    /// <summary>
    /// Bytes of the message being reassembled from chunks; it is cleared after each completed
    /// message.
    /// </summary>
    List<byte> Buffer = new List<byte>();

    /// <summary>
    /// Lets incoming chunks deserialize only as LobbyBufferPacket; any other type name raises
    /// SerializationException.
    /// </summary>
    class LobbyBufferPacketBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(LobbyBufferPacket).FullName)
                return typeof(LobbyBufferPacket);
            throw new SerializationException("Unexpected type: " + typeName);
        }
    }

    protected void StartGame()
    {
        //send start_message
        foreach (var m in NetworkHandler.Instance.NowLobby.Members)
        {
            // The local player is skipped, so only the other members receive StartGamePacket; the
            // local side marks the start directly below.
            if (m.Id != SDK.Matchmaking.Id)
                SendPacket(m.Id, new StartGamePacket());
        }

        //start game
        AddStartGameChat();
    }

    protected void AddStartGameChat()
    {
        IsStartGame = true;
        var chat = Instantiate(InfoChatPrefab);
        chat.transform.SetParent(Chat.transform, false);
        chat.GetComponent<I18nLabel>().text = "multiplayer.chat.start";
        chat.GetComponent<LobbyChat>().SetInfoColor();
        chat.GetComponent<LobbyChat>().InitSize();
        StartCoroutine(ScrollRoutine());

        // The guest detail buttons depend on IsStartGame, so they are refreshed after it turns
        // true.
        InitGuest();
    }

    public virtual void Start()
    {
        // The global store is rebuilt for everyone except an owner continuing an existing game
        // (IsNewGame "False"), who keeps the store from the previous run.
        if (!NetworkHandler.Instance.IsLobbyOwner || NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False")
            Store.Global = new Store(Config, "", RandomWrapper.Create(), false);

        UsingPopup.Init();
        BalancePopup.Init();

        SDK.Matchmaking.OnLobbyMemberJoined += OnMemberJoin;
        SDK.Matchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;
        SDK.Matchmaking.OnChatMessage += OnChatMessage;
        SDK.Matchmaking.OnLobbyDataChanged += OnLobbyDataChanged;

        Title.text = NetworkHandler.Instance.NowLobby.GetData("Title");

        // Posts an entry message for the local player, who is already in the lobby when this runs.
        OnMemberJoin(NetworkHandler.Instance.NowLobby, SDK.Matchmaking.GetFriend(SDK.Matchmaking.Id));

        var now = NetworkHandler.Instance;
        now.NowLobby.SetJoinable(true);
        // The host panel shows only for the owner of a new game before the start; the guest
        // panel's condition is its exact negation, so exactly one of the two is active.
        HostContainer.SetActive(!IsStartGame && now.IsLobbyOwner && now.NowLobby.GetData("IsNewGame") != "False");
        GuestContainer.SetActive(IsStartGame || !now.IsLobbyOwner || now.NowLobby.GetData("IsNewGame") == "False");
        // A guest joining a continued game announces itself to the owner by packet.
        if (NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False" && !NetworkHandler.Instance.IsLobbyOwner)
        {
            SendPacket(NetworkHandler.Instance.NowLobby.Owner.Id, new LobbyEnterPacket());
        }

        SDK.Matchmaking.OnP2PSessionRequest += OnP2pSessionRequest;
    }

    void OnP2pSessionRequest(ulong id)
    {
        // Only users currently in the lobby get a session; requests from anyone else are left
        // unanswered.
        if (NetworkHandler.Instance.NowLobby.Members.Count(m => m.Id == id) > 0)
            SDK.Matchmaking.AcceptP2PSessionWithUser(id);
    }

    /// <summary>
    /// Example: a 120000-byte message goes out as chunks starting at 0, 50000 and 100000, and only
    /// the last has IsDone, because 100000 &gt;= 120000 - 50000. A message of exactly 100000 bytes
    /// marks the chunk at 50000 as done.
    /// </summary>
    public void SendPacket(ulong id, TFMPacket packet)
    {
        var bf = new BinaryFormatter();
        byte[] buff;
        using (var ms = new System.IO.MemoryStream())
        {
            // The whole packet is serialized first, so its length decides how many chunks are
            // sent.
            bf.Serialize(ms, packet);
            buff = ms.ToArray();
        }

        for (int i = 0; i < buff.Length; i += 50000)
        {
            var packetSource = new LobbyBufferPacket()
            {
                Buffer = buff.Skip(i).Take(50000).ToArray(),
                IsDone = (i >= buff.Length - 50000)
            };
            using (var ms = new System.IO.MemoryStream())
            {
                bf.Serialize(ms, packetSource);
                SDK.Matchmaking.SendP2PPacket(id, ms.ToArray());
            }
        }
    }

    /// <summary>
    /// Any change to lobby data refreshes the guest view; members who are not the owner also rerun
    /// InitHost, which is empty here and overridable.
    /// </summary>
    void OnLobbyDataChanged(ILobby obj)
    {
        if (!NetworkHandler.Instance.IsLobbyOwner)
        {
            InitHost();
        }
        InitGuest();
    }

    protected virtual void InitHost()
    {
    }

    public void SetChampionUseTypeDesc()
    {
        // Only the exact value "Total" picks the total text; any other value, including a missing
        // key, shows the custom description.
        if (NetworkHandler.Instance.NowLobby.GetData("ChampionUseType") == "Total")
        {
            SetDesc("multiplayer.1v1.desc.champion_use.total");
        }
        else
        {
            SetDesc("multiplayer.1v1.desc.champion_use.custom");
        }
    }

    public void SetChampionBalanceDesc()
    {
        // Only the exact value "Base" picks the base text; anything else shows the custom
        // description.
        if (NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType") == "Base")
        {
            SetDesc("multiplayer.1v1.desc.champion_balance.base");
        }
        else
        {
            SetDesc("multiplayer.1v1.desc.champion_balance.custom");
        }
    }

    public void SetDesc(string label)
    {
        DescLabel.text = label;
    }

    void OnLobbyMemberLeave(ILobby lobby, IFriend leave)
    {
        // Closes the peer session with the departed member before logging the leave.
        SDK.Matchmaking.CloseP2PSessionWithUser(leave.Id);
        var chat = Instantiate(InfoChatPrefab);
        chat.transform.SetParent(Chat.transform, false);
        chat.GetComponent<I18nLabel>().text = "multiplayer.chat.leave";
        chat.GetComponent<I18nLabel>().SetBuildParam(new Dictionary<string, string>
        {
            { "id", leave.Name }
        });
        chat.GetComponent<LobbyChat>().SetInfoColor();
        chat.GetComponent<LobbyChat>().InitSize();
        StartCoroutine(ScrollRoutine());
    }

    void OnMemberJoin(ILobby lobby, IFriend joined)
    {
        var chat = Instantiate(InfoChatPrefab);
        chat.transform.SetParent(Chat.transform, false);
        chat.GetComponent<I18nLabel>().text = "multiplayer.chat.enter";
        chat.GetComponent<I18nLabel>().SetBuildParam(new Dictionary<string, string>
        {
            { "id", joined.Name }
        });
        chat.GetComponent<LobbyChat>().SetInfoColor();
        chat.GetComponent<LobbyChat>().InitSize();
        StartCoroutine(ScrollRoutine());
    }

    void OnChatMessage(ILobby lobby, IFriend say, string data)
    {
        // Messages starting with '/' are not shown in the log.
        if (data[0] == '/') return;
        var chat = Instantiate(SayChatPrefab);
        chat.transform.SetParent(Chat.transform, false);
        chat.GetComponent<Text>().text = say.Name + " : " + data;
        if (say.IsMe)
        {
            //자기 채팅
            chat.GetComponent<LobbyChat>().SetMyChatColor();
        }
        else
        {
            //다른사람 채팅
            chat.GetComponent<LobbyChat>().SetOtherChatColor();
        }

        chat.GetComponent<LobbyChat>().InitSize();
        StartCoroutine(ScrollRoutine());
    }

    protected IEnumerator ScrollRoutine()
    {
        // Waiting for the end of the frame lets the new entry join the layout before scrolling; 0
        // puts the view at the bottom.
        yield return new WaitForEndOfFrame();
        ChatRect.verticalNormalizedPosition = 0;
    }

    protected virtual void OnDestroy()
    {
        SDK.Matchmaking.OnLobbyMemberJoined -= OnMemberJoin;
        SDK.Matchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
        SDK.Matchmaking.OnChatMessage -= OnChatMessage;
        SDK.Matchmaking.OnLobbyDataChanged -= OnLobbyDataChanged;

        // Sessions are closed for each member still listed, and only if a lobby is still set.
        if (NetworkHandler.Instance.NowLobby != null)
            foreach (var member in NetworkHandler.Instance.NowLobby.Members)
                SDK.Matchmaking.CloseP2PSessionWithUser(member.Id);
        SDK.Matchmaking.OnP2PSessionRequest -= OnP2pSessionRequest;
    }


    void SetGuestDetailButtons()
    {
        // A detail button appears only for Custom settings before the game starts; the label's
        // right edge moves from -4 to -44 to leave room for it.
        if (!IsStartGame && NetworkHandler.Instance.NowLobby.GetData("ChampionUseType") == "Custom")
        {
            GuestChampionUseDetail.SetActive(true);
            GuestChampionUse.rectTransform.offsetMax = new Vector2(-44f, -4f);
        }
        else
        {
            GuestChampionUseDetail.SetActive(false);
            GuestChampionUse.rectTransform.offsetMax = new Vector2(-4f, -4f);
        }

        if (!IsStartGame && NetworkHandler.Instance.NowLobby.GetData("ChampionBalanceType") == "Custom")
        {
            GuestChampionBalanceDetail.SetActive(true);
            GuestChampionBalance.rectTransform.offsetMax = new Vector2(-44f, -4f);
        }
        else
        {
            GuestChampionBalanceDetail.SetActive(false);
            GuestChampionBalance.rectTransform.offsetMax = new Vector2(-4f, -4f);
        }
    }

    public virtual void InitGuest()
    {
        SetGuestDetailButtons();
    }

    /// <summary>
    /// The owner is skipped, and each other member must have IsReady equal to the current RunCount.
    /// Example: with RunCount 2, a member whose IsReady is still "1" from the first run is not
    /// ready.
    /// </summary>
    public bool AllReady()
    {
        var now = NetworkHandler.Instance;
        foreach (var m in now.NowLobby.Members)
        {
            if (now.NowLobby.Owner.Id != m.Id && now.NowLobby.GetMemberData(m, "IsReady") != RunCount + "")
                return false;
        }

        return true;
    }

    protected virtual void HandleMessageFrom(ulong id, byte[] data)
    {
    }

    protected virtual void Update()
    {
        var now = NetworkHandler.Instance;
        // Panel visibility is recomputed every frame with the same rules as Start, so it follows
        // lobby data and IsStartGame.
        HostContainer.SetActive(!IsStartGame && now.IsLobbyOwner && now.NowLobby.GetData("IsNewGame") != "False");
        GuestContainer.SetActive(IsStartGame || !now.IsLobbyOwner || now.NowLobby.GetData("IsNewGame") == "False");

        CloseButton.interactable = !IsStartGame;

        // Drains every waiting packet this frame; each one holds a single chunk.
        while (SDK.Matchmaking.IsP2PPacketAvailable())
        {
            var bpacket = SDK.Matchmaking.ReadP2PPacket();
            if (bpacket != null)
            {
                var bf = new BinaryFormatter();
                bf.Binder = new LobbyBufferPacketBinder();

                using (var ms = new System.IO.MemoryStream(bpacket.Value.Item2))
                {
                    // Chunks are appended in arrival order; when a chunk has IsDone, the joined
                    // bytes go to HandleMessageFrom with that chunk's sender id, and the buffer is
                    // emptied.
                    var packet = (LobbyBufferPacket)bf.Deserialize(ms);
                    Buffer.AddRange(packet.Buffer);
                    if (packet.IsDone)
                    {
                        HandleMessageFrom(bpacket.Value.Item1, Buffer.ToArray());
                        Buffer.Clear();
                    }
                }
            }
        }
    }

    public void ToggleReady()
    {
        var now = NetworkHandler.Instance;
        // Toggles between "0" and the current RunCount; a value left from an earlier run counts as
        // not ready, so the first press sets it.
        if (now.NowLobby.GetMemberData(SDK.Matchmaking.GetFriend(SDK.Matchmaking.Id), "IsReady") == RunCount + "")
        {
            now.NowLobby.SetMemberData("IsReady", "0");
        }
        else
        {
            now.NowLobby.SetMemberData("IsReady", RunCount + "");
        }
    }

    public void Leave()
    {
        // Leaves the lobby before loading the room list scene.
        NetworkHandler.Instance.LeaveLobby();
        SceneManager.LoadScene("RoomListScene");
    }
}
