using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// None is a game with no session: a single-player career, which never needs a platform
/// connection. The match code names that state Offline and the career code None (TodayData's
/// championship days, StadiumView), so both names must mean the one state: a separate Offline
/// that nothing sets would send a single-player match down the network path. Server and Client
/// are the two ends of a multiplayer session.
/// </summary>
public enum NetworkConnectState
{
    None,
    Offline = None,
    Server,
    Client,
}

/// <summary>
/// The one place the game sends packets through. It holds the session state and the lobby, and
/// hands the traffic to SDK.Matchmaking. Without a session every send is dropped, so a
/// single-player career never touches a platform.
/// </summary>
public class NetworkHandler : MonoBehaviour
{
    public static NetworkHandler Instance { get; private set; }

    // This player's index: the ID of the TeamInfo and TodayData it plays.
    public static int PlayerIndex;

    public NetworkConnectState State { get; private set; }
    public bool InLobby;
    public ILobby NowLobby;

    public bool IsLobbyOwner => NowLobby != null && NowLobby.IsOwnedBy(SDK.Matchmaking.Id);

    private void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        PacketHandler.Init();
    }

    // The platform's matchmaking handler starts listening once, after every Awake of the scene
    // (the platform's handler sets SDK.Matchmaking in its own Awake).
    private void Start()
    {
        if (Instance == this)
            SDK.Matchmaking?.Init();
    }

    private void Update()
    {
        if (State.IsInGame())
            SDK.Matchmaking.ReceivePacket();
        if (State == NetworkConnectState.Server)
            MatchFlowHandler.Instance.Tick(Time.deltaTime);
    }

    public void OpenServer(bool isLocal = false)
    {
        State = NetworkConnectState.Server;
        SDK.Matchmaking.OpenServer(isLocal);
    }

    public void Connect(ulong serverId, bool isLocal = false)
    {
        State = NetworkConnectState.Client;
        SDK.Matchmaking.Connect(serverId, isLocal);
    }

    // leaveLobby: also leave the lobby, for a player going back to the title.
    public void CloseServer(bool leaveLobby = false)
    {
        SDK.Matchmaking.CloseServer();
        State = NetworkConnectState.None;
        if (leaveLobby)
            LeaveLobby();
    }

    public void Disconnect(bool leaveLobby = false)
    {
        SDK.Matchmaking.Disconnect();
        State = NetworkConnectState.None;
        if (leaveLobby)
            LeaveLobby();
    }

    public void LeaveLobby()
    {
        NowLobby?.Leave();
        NowLobby = null;
        InLobby = false;
    }

    // The server's own player has no connection of its own, so it always counts as connected.
    public bool IsConnected(int playerIndex)
    {
        return playerIndex == PlayerIndex || SDK.Matchmaking.IsConnected(playerIndex);
    }

    public void SendToServer<T>(T packet) where T : TFMPacket
    {
        if (State.IsInGame())
            SDK.Matchmaking.SendPacket(packet);
    }

    // Runs a bot's request on the server as if the player at playerIndex had sent it.
    public void SendToServerBot<T>(int playerIndex, T packet) where T : TFMPacket
    {
        packet.PlayerIndex = playerIndex;
        PacketHandler.Publish(packet);
    }

    public void SendToPlayer<T>(int playerIndex, T packet) where T : TFMPacket
    {
        if (State == NetworkConnectState.Server)
            SDK.Matchmaking.SendToPlayer(playerIndex, packet);
    }

    public void SendToClient<T>(uint clientId, T packet) where T : TFMPacket
    {
        if (State == NetworkConnectState.Server)
            SDK.Matchmaking.SendToClient(clientId, packet);
    }

    // withmine: the server also handles the packet itself.
    public void BroadcastToClient<T>(T packet, bool withmine = false) where T : TFMPacket
    {
        if (State == NetworkConnectState.Server)
            SDK.Matchmaking.BroadcastToClient(packet, withmine);
    }

    // Tells a client the player index its connection plays.
    public void SetClientPlayerIndex(uint clientId)
    {
        SendToClient(clientId, new SetIndexPacket { Index = (int)SDK.Matchmaking.GetConnection(clientId).UserData });
    }

    [SubscribePacket]
    public static void OnSetIndex(SetIndexPacket packet)
    {
        PlayerIndex = packet.Index;
    }

    [SubscribePacket]
    public static void OnStoreSync(StoreSyncPacket packet)
    {
        Store.Global.Data = packet.Data;
        Store.Global.InitEntry();
        // As a loaded store does (Store.Init): the champions enter at the synced patch order.
        Store.Global.Get<PatchOrderData>(0)?.InitPatchOrder(Store.Global.Get<TodayData>(0), Store.Global.Get<GamePlusData>(0), Store.Global.Config.Game, default(UnityRandom));
    }

    [SubscribePacket]
    public static void OnChangeScene(ChangeScenePacket packet)
    {
        SceneManager.LoadScene(packet.SceneName);
    }
}
