/*
 * Adapts Steamworks lobby, P2P and networking-socket calls to the game's IMatchmakingSDK
 * interface. Init subscribes the Steam callbacks. The handlers wrap Steam structs in SteamLobby or
 * SteamFriend and re-raise them through private events, which callers reach through the explicit
 * interface accessors. The handlers also update NetworkHandler.Instance lobby state and publish
 * the local player's member data. A host calls OpenServer to run a TFMSocketManager on a
 * background thread, and a client calls Connect to run a TFMConnectionManager the same way.
 * ReceivePacket pumps whichever manager exists, and the send methods route by
 * NetworkHandler.Instance.State.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Steamworks;
using Steamworks.Data;

public class SteamMatchmakingHandler : MonoBehaviour, IMatchmakingSDK
{
    private TFMSocketManager SocketManager; // Server: 각 Client의 Connection을 가짐.
    private TFMConnectionManager ConnectionManager; // Client: Server의 Connection 하나 가짐.

    /// <summary>
    /// Background thread that executes SocketManager.Run; CloseServer interrupts it and clears it,
    /// and IsBackground keeps it from holding the process open.
    /// </summary>
    private Thread ServerWorker;
    /// <summary>
    /// Background thread that executes ConnectionManager.Run; Disconnect interrupts it and clears
    /// it.
    /// </summary>
    private Thread ConnectWorker;

    // 자신의 ID
    public ulong Id { get => SteamClient.SteamId; }

    // 연결이 되어 있는지 확인한다. 
    // SocketManager의 경우, Init() 처리에서 곧바로 생성.
    public bool HasConnection { get => SocketManager != null || ConnectionManager != null; }

    // Server인지 확인함. SocketManager는 서버측만 생성 가능
    public bool IsServer => SocketManager != null;

    // 초기화. 콜백 Delegating하는 구문
    
    public void Init()
    {
        // Nothing is relayed until Init runs, and since += adds a new delegate each time, calling
        // Init twice makes every handler fire twice per Steam callback.
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoinedHandle;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyDataChanged += OnLobbyDataChangedHandle;
        SteamMatchmaking.OnLobbyMemberDisconnected += OnLobbyMemberDisconnectedHandle;
        SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeaveHandle;
        SteamMatchmaking.OnChatMessage += OnChatMessageHandle;
        SteamNetworking.OnP2PSessionRequest += OnP2PSessionRequestHandle;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;
    }

    private void OnLobbyMemberDisconnectedHandle(Steamworks.Data.Lobby lobby, Friend friend)
    {
    }

    private void OnLobbyMemberLeaveHandle(Steamworks.Data.Lobby lobby, Friend friend)
    {
        // Steam structs are wrapped so subscribers only ever see ILobby and IFriend.
        InternalOnLobbyMemberLeave?.Invoke(new SteamLobby(lobby), new SteamFriend(friend));
    }

    private void OnP2PSessionRequestHandle(SteamId steamId)
    {
        // Only the requester's raw id is forwarded; accepting the session is a separate call
        // through AcceptP2PSessionWithUser.
        OnP2PSessionRequest?.Invoke(steamId.Value);
    }

    private void OnLobbyDataChangedHandle(Steamworks.Data.Lobby lobby)
    {
        InternalOnLobbyDataChanged?.Invoke(new SteamLobby(lobby));
    }

    private void OnLobbyCreated(Steamworks.Result result, Steamworks.Data.Lobby lobby)
    {
        // Only the creator gets this callback, so the creator is always player index 0.
        // OnLobbyEntered does not set PlayerIndex for joiners. A failed creation leaves no lobby.
        if (result != Steamworks.Result.OK)
            return;
        NetworkHandler.Instance.NowLobby = new SteamLobby(lobby);
        NetworkHandler.Instance.InLobby = true;
        NetworkHandler.PlayerIndex = 0;

        // Lobby member data holds strings only, so the logo bytes are Base64-encoded; only these
        // two keys are written here, while OnLobbyEntered also writes the coach and ready keys.
        lobby.SetMemberData("TeamName", CommonStore.Data.TeamName);
        lobby.SetMemberData("TeamSymbol", Convert.ToBase64String(CommonStore.Data.TeamLogo.RawData));
    }
    
    /// <summary>
    /// Runs on every lobby entry, marking NetworkHandler as in a lobby and publishing the local
    /// profile as member data for other members to read.
    /// </summary>
    private void OnLobbyEntered(Steamworks.Data.Lobby lobby)
    {
        NetworkHandler.Instance.NowLobby = new SteamLobby(lobby);
        NetworkHandler.Instance.InLobby = true;

        lobby.SetMemberData("TeamName", CommonStore.Data.TeamName);
        lobby.SetMemberData("TeamSymbol", Convert.ToBase64String(CommonStore.Data.TeamLogo.RawData));
        lobby.SetMemberData("CoachHair", CommonStore.Data.CoachHair.ToString());
        lobby.SetMemberData("CoachName", CommonStore.Data.CoachName.ToString());
        // Readiness is reset to "no" on each entry, so a player who leaves and rejoins is never
        // carried in as ready.
        lobby.SetMemberData("IsReady", "no");
    }
    
    /// <summary>
    /// Handles a join request from the Steam overlay; async void means a failure inside cannot be
    /// awaited by a caller.
    /// </summary>
    private async void OnGameLobbyJoinRequested(Steamworks.Data.Lobby lobby, SteamId steamID)
    {
        // A request is ignored while already in a lobby, so the user must leave the current lobby
        // before accepting another.
        if(NetworkHandler.Instance.InLobby)
            return;

        // On a failed join nothing changes; on success NowLobby and InLobby are set by
        // OnLobbyEntered, not here.
        RoomEnter joinRet = await lobby.Join();
        if(joinRet != RoomEnter.Success)
            return;

        string gameType = lobby.GetData("GameType");

        // Only the exact value "SingleMatch" picks the single-match scene; any other value,
        // including an unset key, loads LeagueLobbyScene.
        if(gameType== "SingleMatch")
        {
            SceneManager.LoadScene("SingleMatchLobbyScene");
        }
        else
        {
            SceneManager.LoadScene("LeagueLobbyScene");
        }


    }

    /// <summary>
    /// Backing event for IMatchmakingSDK.OnLobbyMemberJoined, raised from
    /// OnLobbyMemberJoinedHandle.
    /// </summary>
    private event Action<ILobby, IFriend> InternalOnLobbyMemberJoined;
    /// <summary>
    /// Raised with the requesting user's SteamId converted to ulong.
    /// </summary>
    public event Action<ulong> OnP2PSessionRequest;

    // Owner가 강제퇴장시키는 메세지
    private void OnChatMessageHandle(Steamworks.Data.Lobby lobby, Friend friend, string message)
    {
        // Every chat message reaches subscribers first, including messages from other lobbies and
        // kick commands; the kick check below applies only to the current lobby.
        InternalOnChatMessage?.Invoke(new SteamLobby(lobby), new SteamFriend(friend), message);
        // Both ids are compared as strings because NowLobby.Id is a string.
        if (lobby.Id.ToString() != NetworkHandler.Instance.NowLobby.Id)
            return;
           

        // Only the lobby owner's messages can kick; for example "/kick 123" splits into ["/kick",
        // "123"], and the local user leaves if its SteamId prints as "123".
        if((ulong)friend.Id == (ulong)lobby.Owner.Id)
        {
            if(message.StartsWith("/kick"))
            {
                string[] parsed = message.Split(' ');
                // A bare "/kick" yields one token and is ignored; tokens after the target id are
                // ignored too.
                if(parsed.Length < 2)
                    return;

                string target = parsed[1];
                if(target == SteamClient.SteamId.Value.ToString())
                {
                    NetworkHandler.Instance.LeaveLobby();
                }
            }
        }
        
    }

    private void OnLobbyMemberJoinedHandle(Steamworks.Data.Lobby lobby, Friend friend)
    {
        InternalOnLobbyMemberJoined?.Invoke(new SteamLobby(lobby), new SteamFriend(friend));
    }

    /// <summary>
    /// Explicit interface events forward to private backing events, so subscribers can only attach
    /// through an IMatchmakingSDK reference.
    /// </summary>
    event Action<ILobby, IFriend> IMatchmakingSDK.OnLobbyMemberJoined
    {
        add => InternalOnLobbyMemberJoined += value;
        remove => InternalOnLobbyMemberJoined -= value;
    }

    private event Action<ILobby, IFriend> InternalOnLobbyMemberLeave;

    event Action<ILobby, IFriend> IMatchmakingSDK.OnLobbyMemberLeave
    {
        add => InternalOnLobbyMemberLeave += value;
        remove => InternalOnLobbyMemberLeave -= value;
    }

    private event Action<ILobby, IFriend, string> InternalOnChatMessage;

    event Action<ILobby, IFriend, string> IMatchmakingSDK.OnChatMessage
    {
        add => InternalOnChatMessage += value;
        remove => InternalOnChatMessage -= value;
    }

    private event Action<ILobby> InternalOnLobbyDataChanged;

    event Action<ILobby> IMatchmakingSDK.OnLobbyDataChanged
    {
        add => InternalOnLobbyDataChanged += value;
        remove => InternalOnLobbyDataChanged -= value;
    }

    // public
    public void SetUserData(int idx, string key, string value)
    {
        // Server only: with no server open, SocketManager is null and this throws a
        // NullReferenceException.
        SocketManager.SetUserData(idx, key, value);
    }

    public bool IsConnected(int playerIndex)
    {
        // True when any connection's UserData equals playerIndex, so it matches on the player
        // index attached to the connection, not on list position.
        int conidx = SocketManager.Connected.FindIndex((con) => con.UserData == playerIndex);
        return conidx >= 0 && conidx < SocketManager.Connected.Count;
    }

    public IConnection GetConnection(uint clientID)
    {
        // Searches by connection Id, unlike GetConnectionByIndex, which uses list position; both
        // return a new SteamConnection wrapper on each call, or null when nothing matches.
        int conidx = SocketManager.Connected.FindIndex((con) => con.Id == clientID);

        if (conidx < 0 || conidx >= SocketManager.Connected.Count)
            return null;

        return new SteamConnection(SocketManager.Connected[conidx]);
    }

    public IConnection GetConnectionByIndex(int idx)
    {
        if(idx < 0 || idx >= SocketManager.Connected.Count)
            return null;

        return new SteamConnection(SocketManager.Connected[idx]);
    }

    // SocketManager, ConnectionManager 둘다 call을 처리하기 때문에 이렇게 한방에 처리
    public void ReceivePacket()
    {
        // Both calls are null-conditional, so this does nothing before OpenServer or Connect and
        // pumps both managers when both exist.
        SocketManager?.ReceivePacket();
        ConnectionManager?.ReceivePacket();
    }

    /// <summary>
    /// In Client state the packet goes to the server; in Server state the host stamps its own
    /// ServerIndex and delivers the packet to itself; in any other state nothing is sent.
    /// </summary>
    public void SendPacket<T>(T packet) where T : TFMPacket
    {
        // Client
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
            ConnectionManager?.SendPacket(packet);
        
        // Server
        if (NetworkHandler.Instance.State == NetworkConnectState.Server)
        {
            packet.PlayerIndex = SocketManager.ServerIndex;
            SocketManager?.SendPacketSelf(packet);
        }
    }

    public void SendPacketSelf<T>(T packet) where T : TFMPacket
    {
        // No state check here; this is a no-op when no server is open.
        SocketManager?.SendPacketSelf(packet);
    }

    /// <summary>
    /// Server only: the host's own index is delivered locally, any other index is resolved to a
    /// connection through UserData and sent by that connection's Id, and an unknown index is
    /// silently dropped.
    /// </summary>
    public void SendToPlayer<T>(int playerIndex, T packet) where T : TFMPacket
    {
        if (NetworkHandler.Instance.State != NetworkConnectState.Server)
            return;

        if(playerIndex == SocketManager.ServerIndex)
        {
            SocketManager.SendPacketSelf(packet);
            return;
        }

        int conidx = SocketManager.Connected.FindIndex((c) => c.UserData == playerIndex);

        if (conidx < 0 || conidx >= SocketManager.Connected.Count)
            return;

        SocketManager.SendPacket(SocketManager.Connected[conidx].Id, packet);
    }

    public void SendToClient<T>(uint idx, T packet) where T : TFMPacket
    {
        if (NetworkHandler.Instance.State != NetworkConnectState.Server)
            return;

        // idx is a connection Id, not a player index; use SendToPlayer to address by player index.
        SocketManager.SendPacket(idx, packet);
    }

    public void BroadcastToClient<T>(T packet, bool withServer = true) where T : TFMPacket
    {
        if (NetworkHandler.Instance.State != NetworkConnectState.Server)
            return;

        // withServer is passed on to BroadcastPacket unchanged.
        SocketManager.BroadcastPacket(packet, withServer);
    }

    public void OpenServer(bool isLocal = false)
    {
        // isLocal 사용시 P2PSession 생성?하면서 함수 호출 종료 안되는 버그 존재
        // local connect를 하려면 server측 lobby에서 connect로 들어가야함
        if (isLocal)
            SocketManager = SteamNetworkingSockets.CreateNormalSocket<TFMSocketManager>(NetAddress.AnyIp((ushort)12345));
        else
            SocketManager = SteamNetworkingSockets.CreateRelaySocket<TFMSocketManager>(0);

        SocketManager.IsLocal = isLocal;

        // ThreadInterruptedException is caught so that CloseServer's Interrupt ends the thread
        // without an unhandled exception.
        ServerWorker = new Thread(() => { try { SocketManager.Run(); } catch (ThreadInterruptedException) { } }) { IsBackground = true };
        ServerWorker.Start();

        return;
    }

    public void CloseServer()
    {
        // Calling this again after the server has closed is a no-op.
        if (SocketManager == null)
            return;

        SocketManager.Close();
        // Close runs before the worker is stopped so connections shut down while it is still alive.
        ServerWorker.Interrupt();

        // Clearing the field makes IsServer false, and HasConnection false unless a client
        // connection also exists.
        SocketManager = null;
        ServerWorker = null;
    }
    // server steam id, isLocal
    public void Connect(ulong serverId, bool isLocal = false)
    {
        // isLocal 사용시 P2PSession 생성?하면서 함수 호출 종료 안되는 버그 존재
        // local connect를 하려면 server측 lobby에서 connect로 들어가야함
        if (isLocal)
        {
            // In local mode serverId is not used; the client always dials LocalHost on the port
            // OpenServer listens on.
            ConnectionManager = SteamNetworkingSockets.ConnectNormal<TFMConnectionManager>(NetAddress.LocalHost((ushort)12345));
        }
        else
        {
            // Virtual port 0 matches the relay socket created by OpenServer on the host.
            ConnectionManager = SteamNetworkingSockets.ConnectRelay<TFMConnectionManager>(serverId, 0);
        }

        // Uses the same interrupt-tolerant worker pattern as OpenServer, stopped by Disconnect.
        ConnectWorker = new Thread(() => { try { ConnectionManager.Run(); } catch (ThreadInterruptedException) { } }) { IsBackground = true };
        ConnectWorker.Start();
    }

    public void Disconnect()
    {
        // With no client connection this returns at once, so repeated calls do nothing.
        if (ConnectionManager == null)
            return;

        ConnectionManager.Close();
        ConnectWorker.Interrupt();

        ConnectionManager = null;
        ConnectWorker = null;
    }

    /// <summary>
    /// Returns null when no server is open, whereas SetUserData throws in that case.
    /// </summary>
    public string GetUserData(int idx, string key) => SocketManager?.GetUserData(idx, key);

    // ID로 친구 객체를 가져옴.
    public IFriend GetFriend(ulong id) => new SteamFriend(new Friend(id));

    /// <summary>
    /// Requires an open server; the value set here is what SendPacket stamps and what SendToPlayer
    /// treats as the host itself.
    /// </summary>
    public void SetServerIndex(int id) => SocketManager.ServerIndex = id;
    public void AcceptP2PSessionWithUser(ulong id)
    {
        // These P2P members pass straight through to Steam's older SteamNetworking API, separate
        // from the socket managers above.
        SteamNetworking.AcceptP2PSessionWithUser(id);
    }

    public void CloseP2PSessionWithUser(ulong id)
    {
        SteamNetworking.CloseP2PSessionWithUser(id);
    }


    public void SendP2PPacket(ulong id, byte[] data)
    {
        SteamNetworking.SendP2PPacket(id, data);
    }

    public bool IsP2PPacketAvailable()
    {
        return SteamNetworking.IsP2PPacketAvailable();
    }

    /// <summary>
    /// Returns null when no packet is queued; otherwise returns the sender's id and the payload
    /// bytes.
    /// </summary>
    public (ulong, byte[])? ReadP2PPacket()
    {
        P2Packet? packet = SteamNetworking.ReadP2PPacket();
        if (!packet.HasValue)
            return null;
        return ((ulong)packet.Value.SteamId, packet.Value.Data);
    }

    /// <summary>
    /// id must be a decimal ulong string, or ulong.Parse throws.
    /// </summary>
    public void OpenGameInviteOverlay(string id) => SteamFriends.OpenGameInviteOverlay(ulong.Parse(id));

    /// <summary>
    /// Returns null when Steam reports no lobby, so callers must check the result before using it.
    /// </summary>
    private async Task<ILobby> InternalCreate(int maxMembers = 100)
    {
        Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(maxMembers);
        if (!lobby.HasValue)
            return null;
        return new SteamLobby(lobby.Value);
    }

    public IAsyncTask<ILobby> CreateLobbyAsync(int maxMembers = 100)
    {
        // Calling InternalCreate starts the Steam request immediately; AsyncSystemTask only wraps
        // the running Task.
        return new AsyncSystemTask<ILobby>(InternalCreate(maxMembers));
    }

    private async Task<ILobby> InternalJoin(ulong id)
    {
        Lobby? lobby = await SteamMatchmaking.JoinLobbyAsync(id);
        if (!lobby.HasValue)
            return null;
        return new SteamLobby(lobby.Value);
    }

    public IAsyncTask<ILobby> JoinLobbyAsync(string id)
    {
        // A malformed id throws from ulong.Parse synchronously, before any task exists.
        return new AsyncSystemTask<ILobby>(InternalJoin(ulong.Parse(id)));
    }

    public string Name => SteamClient.Name;

    /// <summary>
    /// Reports 0 when no server is open.
    /// </summary>
    public int ConnectedCount => SocketManager?.Connected.Count ?? 0;

    /// <summary>
    /// Each read builds a new query wrapper around Steam's lobby list.
    /// </summary>
    public ILobbyQuery LobbyList => new SteamLobbyQuery(SteamMatchmaking.LobbyList);

    // 멀티플레이 지원여부
    public bool SupportPrivate => true;

    // 친구 초대 지원여부
    public bool SupportInviteFriend => true;
}
