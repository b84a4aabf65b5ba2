/*
 * Contract for the multiplayer backend: user identity, a server and client model addressed by
 * player index or client id, TFMPacket sending in several directions, lobby creation, joining and
 * listing with member, chat and data events, and raw peer-to-peer sessions. Lobby creation and
 * joining return IAsyncTask values to be polled, while SupportPrivate and SupportInviteFriend
 * report which optional features are available.
 */
using UnityEngine;
using System;

public interface IMatchmakingSDK
{
    ulong Id { get; }

    string Name { get; }

    bool HasConnection { get; }

    bool IsServer { get; }

    void SetServerIndex(int idx);

    void Init();

    void SetUserData(int idx, string key, string value);

    bool IsConnected(int playerIndex);

    IConnection GetConnection(uint clientID);

    IConnection GetConnectionByIndex(int index);

    void ReceivePacket();

    /// <summary>
    /// Each generic send method accepts only TFMPacket or its subclasses.
    /// </summary>
    void SendPacket<T>(T packet) where T : TFMPacket;

    void SendPacketSelf<T>(T packet) where T : TFMPacket;

    void SendToPlayer<T>(int playerIndex, T packet) where T : TFMPacket;

    void SendToClient<T>(uint idx, T packet) where T : TFMPacket;

    void BroadcastToClient<T>(T packet, bool withServer=true) where T : TFMPacket;

    void OpenServer(bool isLocal = false);

    void CloseServer();

    void Connect(ulong serverId, bool isLocal = false);

    void Disconnect();

    void OpenGameInviteOverlay(string id);

    string GetUserData(int idx, string key);

    int ConnectedCount { get; }

    IFriend GetFriend(ulong id);

    event Action<ILobby, IFriend> OnLobbyMemberJoined;

    event Action<ILobby, IFriend> OnLobbyMemberLeave;

    event Action<ILobby, IFriend, string> OnChatMessage;

    event Action<ILobby> OnLobbyDataChanged;

    event Action<ulong> OnP2PSessionRequest;

    void AcceptP2PSessionWithUser(ulong id);

    void CloseP2PSessionWithUser(ulong id);

    void SendP2PPacket(ulong id, byte[] data);

    /// <summary>
    /// ReadP2PPacket returns a nullable tuple of sender id and bytes, so callers must handle a null
    /// result.
    /// </summary>
    bool IsP2PPacketAvailable();

    (ulong id, byte[] data)? ReadP2PPacket();

    IAsyncTask<ILobby> CreateLobbyAsync(int maxMembers = 100);

    IAsyncTask<ILobby> JoinLobbyAsync(string id);

    ILobbyQuery LobbyList { get; }

    bool SupportPrivate { get; }

    bool SupportInviteFriend { get; }
}
