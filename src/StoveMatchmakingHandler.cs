/*
 * Runs lobby matchmaking and in-game networking on top of StoveMatchSDK, with lobby binary
 * messages carrying all game traffic. Lobby create, join and list requests become task ids: each
 * id waits in a per-kind FIFO queue until the matching SDK callback stores its result in
 * TaskResult. Outgoing packets are serialized with BinaryFormatter, split into chunks that carry a
 * per-sender serial, and queued. A coroutine then sends them in length-prefixed batches. Incoming
 * batches are split into ReceiveQueue, and once the game start is confirmed FixedUpdate hands them
 * to HandlePacket in serial order per sender. HandlePacket reassembles chunks and publishes them.
 * Init must run before the SDK events can reach this object, and creating or joining a lobby
 * resets all serial counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Stove.PCSDK.NET.Matchmaking;
using UnityEngine;

public class StoveMatchmakingHandler : MonoBehaviour, IMatchmakingSDK {
  /// <summary>
  /// Per-player string data keyed by player index, filled by SetUserData and cleared by OpenServer.
  /// </summary>
  Dictionary<int, UserData> UserData = new Dictionary<int, UserData>();

  /// <summary>
  /// Packets that have arrived but are not yet handled, keyed by sender id and serial; a repeated
  /// pair makes Dictionary.Add throw.
  /// </summary>
  Dictionary<(ulong, int), StovePacket> ReceiveQueue = new Dictionary<(ulong, int), StovePacket>();
  /// <summary>
  /// Next serial expected from each sender; a sender gets 0 here on its first batch.
  /// </summary>
  Dictionary<ulong, int> LastSerial = new Dictionary<ulong, int>();
  /// <summary>
  /// Length-unprefixed serialized frames, each tagged with the lobby id current when it was queued.
  /// </summary>
  Queue<(string, byte[])> SendQueue = new Queue<(string, byte[])>();
  bool WaitOnSend = true;

  /// <summary>
  /// Partial payloads keyed by sender and PacketId, grown chunk by chunk until the chunk marked
  /// IsLast arrives.
  /// </summary>
  Dictionary<(ulong, int), List<byte>> Buffers = new Dictionary<(ulong, int), List<byte>>();

  /// <summary>
  /// Results of finished requests by task id; a failed request stores null, so it still counts as
  /// complete.
  /// </summary>
  Dictionary<int, object> TaskResult = new Dictionary<int, object>();
  /// <summary>
  /// Each queue pairs requests with callbacks by order: with two JoinLobbyAsync calls holding ids 4
  /// and 5, the first join callback completes 4.
  /// </summary>
  Queue<int> CreateLobbyTasks = new Queue<int>();
  Queue<int> JoinTasks = new Queue<int>();
  Queue<int> RequestLobbyListTasks = new Queue<int>();
  /// <summary>
  /// One counter for all three request kinds, so task ids never collide across kinds.
  /// </summary>
  int LastTaskID = 0;

  Queue<(ulong, byte[])> P2PPackets = new Queue<(ulong, byte[])>();

  NetworkConnectState State;
  int ServerIndex;

  public ulong Id { get; set; }
  public string Name { get; set; }

  public bool HasConnection => State != NetworkConnectState.None;
  public bool IsServer => State == NetworkConnectState.Server;
  /// <summary>
  /// Lobby member count minus one, so a lobby of 4 members reports 3, and 0 when there is no lobby.
  /// </summary>
  public int ConnectedCount => NetworkHandler.Instance.NowLobby == null ? 0 : NetworkHandler.Instance.NowLobby.MemberCount - 1;
  public ILobbyQuery LobbyList => new StoveLobbyQuery(this);

  public event Action<ILobby, IFriend> OnLobbyMemberJoined;
  public event Action<ILobby, IFriend> OnLobbyMemberLeave;
  public event Action<ILobby, IFriend, string> OnChatMessage;
  public event Action<ILobby> OnLobbyDataChanged;
  public event Action<ulong> OnP2PSessionRequest;

  /// <summary>
  /// Handles at most one packet per sender per tick, and only the expected serial: if serials 0 and
  /// 2 are queued, this tick handles 0 and moves to 1, and 2 waits until 1 arrives. Before the game
  /// start is confirmed nothing is handled and packets accumulate. The loop walks a copy because
  /// the counters are written inside it.
  /// </summary>
  private void FixedUpdate() {
    if (StartGameChecked) {
      var lastSerialClone = LastSerial.ToList();
      foreach (var pair in lastSerialClone) {
        if (ReceiveQueue.ContainsKey((pair.Key, pair.Value))) {
          HandlePacket(pair.Key, pair.Value);
          LastSerial[pair.Key]++;
        }
      }
    }

    // Pumps pending SDK callbacks every tick, which is how the On* handlers registered in Init get
    // invoked.
    StoveMatchSDK.RunCallback();
  }

  /// <summary>
  /// Consumes one queued packet. P2P packets are queued for ReadP2PPacket only when addressed to
  /// this user. Other packets are appended to their reassembly buffer, which relies on FixedUpdate
  /// handing chunks over in serial order.
  /// </summary>
  void HandlePacket(ulong id, int serial) {
    var packet = ReceiveQueue[(id, serial)];
    ReceiveQueue.Remove((id, serial));

    if (packet.Type == StovePacketType.P2P) {
      Debug.Log("P2P");
      if (packet.To == SDK.Matchmaking.Id) {
        Debug.Log($"P2P work, from: {id}");
        P2PPackets.Enqueue((id, packet.Data));
      }
    } else {
      Debug.Log("TFM packet");
      if (Buffers.ContainsKey((id, packet.PacketId)))
        Buffers[(id, packet.PacketId)].AddRange(packet.Data);
      else
        Buffers.Add((id, packet.PacketId), packet.Data.ToList());

      // Only the final chunk triggers decoding; before it the buffer holds just a prefix of the
      // serialized object.
      if (packet.IsLast) {
        var buffer = Buffers[(id, packet.PacketId)];
        Buffers.Remove((id, packet.PacketId));
        
        var bf = new BinaryFormatter { Binder = new GameTypeBinder() };
        using(var memStream = new System.IO.MemoryStream(buffer.ToArray())) {
          TFMPacket pkt = (TFMPacket)bf.Deserialize(memStream);
          Debug.Log(packet.Type);
          Debug.Log(packet.To);
          Debug.Log(SDK.Matchmaking.Id);

          // Every chunk is buffered whatever its target, but the decoded packet is published only
          // if it is a broadcast or addressed to this user.
          if (packet.Type == StovePacketType.Broadcast || packet.To == SDK.Matchmaking.Id) {
            Debug.Log("packet published");
            PacketHandler.Publish(pkt);
          }
        }
      }
    }
  }

  /// <summary>
  /// Sends at most one batch per 0.405 seconds. Each frame is a 4-byte length from BitConverter
  /// followed by the data, and a batch stops before passing 19000 bytes. Example: frames of 9000,
  /// 9000 and 500 bytes give 9004, 18008 and then 18512 bytes. A further 1000-byte frame would
  /// reach 19516, so it waits for the next batch.
  /// </summary>
  IEnumerator SendRoutine() {
    var lastSend = DateTime.UtcNow;

    while(true) {
      if ((DateTime.UtcNow - lastSend).TotalSeconds <= 0.405f) {
        yield return null;
        continue;
      }

      if (SendQueue.Count == 0) {
        yield return null;
        continue;
      }

      var sendBuf = new List<byte>();
      while(SendQueue.Count > 0) {
        if (sendBuf.Count >= 19000) break;

        var (lobbyId, data) = SendQueue.Peek();
        // Frames queued for another lobby, or queued while there is now no lobby, are discarded
        // instead of sent.
        if (lobbyId != NetworkHandler.Instance.NowLobby?.Id) {
          SendQueue.Dequeue();
          continue;
        }

        if (data.Length + sendBuf.Count + 4 > 19000) break;

        Debug.Log($"add queuing packet to buffer, size = {data.Length}");
        SendQueue.Dequeue();
        sendBuf.AddRange(BitConverter.GetBytes(data.Length));
        sendBuf.AddRange(data);
        WaitOnSend = false;
      }

      Debug.Log($"send buffer size: {sendBuf.Count}");
      // When every frame was discarded nothing is sent and lastSend stays unchanged, so the next
      // frame tries again.
      if (sendBuf.Count == 0) {
        yield return null;
        continue;
      }

      StoveMatchSDK.SendLobbyBinarydata(NetworkHandler.Instance.NowLobby?.Id, sendBuf.ToArray(), "");
      lastSend = DateTime.UtcNow;
    }
  }

  /// <summary>
  /// SendPacketId numbers logical messages and SendSerial numbers chunks; SendP2PPacket also draws
  /// from SendSerial, and lobby create or join resets both.
  /// </summary>
  int SendPacketId = 0;
  int SendSerial = 0;
  /// <summary>
  /// Splits the payload into 17000-byte chunks that share one PacketId and take consecutive
  /// serials. Example: 40000 bytes become chunks of 17000, 17000 and 6000, and only the third has
  /// IsLast. Empty data produces no chunk at all, yet still uses up a PacketId.
  /// </summary>
  public void SendPacketInOpenGame(StovePacket packet) {
    if (NetworkHandler.Instance.NowLobby == null) return;

    var id = SendPacketId;
    SendPacketId++;

    var bf = new BinaryFormatter();

    for(var start = 0; start < packet.Data.Length; start += 17000) {
      var end = Mathf.Min(start + 17000, packet.Data.Length);

      var packetToSend = new StovePacket() {
        Type = packet.Type,
        To = packet.To,
        PacketId = id,
        IsLast = end == packet.Data.Length,
        SerialId = SendSerial++,
        Data = packet.Data.Skip(start).Take(end - start).ToArray()
      };

      using(var stream = new System.IO.MemoryStream()) {
        bf.Serialize(stream, packetToSend);
        // The lobby id captured here is checked again by SendRoutine before sending.
        SendQueue.Enqueue((NetworkHandler.Instance.NowLobby.Id, stream.ToArray()));
        Debug.Log($"queueing, size = {stream.ToArray().Length}");
      }
    }
  }

  /// <summary>
  /// Set by a successful OnStartGame; it gates packet delivery in FixedUpdate as well as
  /// CloseServer and Disconnect.
  /// </summary>
  bool StartGameChecked = false;

  public void AcceptP2PSessionWithUser(ulong id) {
  }

  /// <summary>
  /// Server only. The host can publish locally first. The packet then goes out with To 0 and the
  /// Broadcast type, so every receiver's HandlePacket publishes it.
  /// </summary>
  public void BroadcastToClient<T>(T packet, bool withServer = true) where T : TFMPacket {
    if (NetworkHandler.Instance.State != NetworkConnectState.Server) return;

    if (withServer) {
      SendPacketSelf(packet);
    }

    var bf = new BinaryFormatter();
    using(var stream = new System.IO.MemoryStream()) {
      bf.Serialize(stream, packet);

      var packetParam = new StovePacket() {
        Type = StovePacketType.Broadcast,
        To = 0,
        Data = stream.ToArray()
      };

      SendPacketInOpenGame(packetParam);
    }
  }

  public void CloseP2PSessionWithUser(ulong id) {
  }

  /// <summary>
  /// Does nothing until the game start is confirmed; a server also ends the game on the SDK, then
  /// both roles drop the lobby and return to None.
  /// </summary>
  public void CloseServer() {
    if (!StartGameChecked) return;

    if (State == NetworkConnectState.Server) {
      StoveMatchSDK.EndGame(NetworkHandler.Instance.NowLobby.Id, "", 0);
    }
    NetworkHandler.Instance.InLobby = false;
    NetworkHandler.Instance.NowLobby = null;
    StartGameChecked = false;
    State = NetworkConnectState.None;
  }

  /// <summary>
  /// Only moves the state from None to Client; no SDK call is made here.
  /// </summary>
  public void Connect(ulong serverId, bool isLocal = false) {
    if (State != NetworkConnectState.None) return;
    State = NetworkConnectState.Client;
  }

  /// <summary>
  /// The SDK request goes out first, then the task id is queued; OnCreateLobby completes it.
  /// </summary>
  public IAsyncTask<ILobby> CreateLobbyAsync(int maxMembers = 100) {
    StoveMatchSDK.CreateLobby("", "", maxMembers);
    var id = LastTaskID;
    LastTaskID++;
    CreateLobbyTasks.Enqueue(id);

    return new StoveAsyncTask<ILobby>(this, id);
  }

  /// <summary>
  /// Applies only to a client after the game start is confirmed, and leaves the lobby through the
  /// lobby object.
  /// </summary>
  public void Disconnect() {
    if (!StartGameChecked) return;
    if (State != NetworkConnectState.Client) return;
    State = NetworkConnectState.None;

    StartGameChecked = false;
    NetworkHandler.Instance.InLobby = false;
    NetworkHandler.Instance.NowLobby?.Leave();
    NetworkHandler.Instance.NowLobby = null;
  }

  /// <summary>
  /// clientId indexes the members with the owner removed, in Members order; an index past the end
  /// throws ArgumentOutOfRangeException.
  /// </summary>
  public IConnection GetConnection(uint clientId) {
    return new StoveConnection(NetworkHandler.Instance.NowLobby.Members.Where(x => x.Id != NetworkHandler.Instance.NowLobby.Owner.Id).ToList()[(int)clientId].Id);
  }

  /// <summary>
  /// With members [owner, A, B], index 1 gives B and index 2 gives null.
  /// </summary>
  public IConnection GetConnectionByIndex(int index) {
    var list = NetworkHandler.Instance.NowLobby.Members.Where(x => x.Id != NetworkHandler.Instance.NowLobby.Owner.Id).ToList();
    if (index < 0 || index >= list.Count) return null;
    return new StoveConnection(list[index].Id);
  }

  /// <summary>
  /// Linear search of the current lobby's members; null when there is no lobby or no match.
  /// </summary>
  public IFriend GetFriend(ulong id) {
    if (NetworkHandler.Instance.NowLobby == null) return null;

    foreach (var item in NetworkHandler.Instance.NowLobby.Members) {
      if (item.Id == id) return item;
    }
    return null;
  }

  public string GetUserData(int idx, string key) {
    if (!UserData.ContainsKey(idx))
      return null;
    return UserData[idx].Get(key);
  }

  /// <summary>
  /// The SDK must initialize before Id and Name are stored; Connect only starts the connection, and
  /// OnEventConnect reports the outcome.
  /// </summary>
  public void InitUser(ulong id, string name) {
    StoveMatchSDK.LogLevel = 2;
    if (!StoveMatchSDK.Initialize()) {
      Debug.Log("Match SDK Initialize Failed.");
      return;
    }

    this.Id = id;
    this.Name = name;

    Debug.Log("try to connect StoveMatchSDK..");
    StoveMatchSDK.Connect(name);
  }

  /// <summary>
  /// Must run before any SDK callback can reach this object; a second call would register each
  /// handler twice and start a second send coroutine.
  /// </summary>
  public void Init() {
    StoveMatchSDK.Callback.EventConnect += OnEventConnect;
    StoveMatchSDK.Callback.EventRequestLobbyList += OnEventRequestLobbyList;
    StoveMatchSDK.Callback.EventGetLobbyUserList += OnEventGetLobbyUserList;
    StoveMatchSDK.Callback.EventUpdateLobbyData += OnEventUpdateLobbyData;
    StoveMatchSDK.Callback.EventUpdateLobbyUser += OnEventUpdateLobbyUser;
    StoveMatchSDK.Callback.EventRecvLobbyMessage += OnEventRecvLobbyMessage;
    StoveMatchSDK.Callback.EventSendLobbyMessage += OnEventSendLobbyMessage;
    StoveMatchSDK.Callback.EventSetLobbyData += OnEventSetLobbyData;
    StoveMatchSDK.Callback.EventGetLobbyData += OnEventGetLobbyData;
    StoveMatchSDK.Callback.EventJoinLobby += OnJoinLobby;
    StoveMatchSDK.Callback.EventCreateLobby += OnCreateLobby;
    StoveMatchSDK.Callback.EventUserJoin += OnUserJoin;
    StoveMatchSDK.Callback.EventUserLeave += OnUserLeave;
    StoveMatchSDK.Callback.EventLeaveLobby += OnLeaveLobby;
    StoveMatchSDK.Callback.EventRecvLobbyBinarydata += OnRecvLobbyBinarydata;
    StoveMatchSDK.Callback.EventSendLobbyBinarydata += OnSendLobbyBinarydata;
    StoveMatchSDK.Callback.EventStartGame += OnStartGame;

    StartCoroutine(SendRoutine());
  }

  void OnLeaveLobby(StovePCMatchmakingError error, StovePCMatchmakingLeaveLobby leaveLobby) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log($"Error: {error.result}");
      return;
    }

    Debug.Log("leaved from lobby");
  }

  /// <summary>
  /// Confirms the start requested by OpenServer and turns on packet delivery in FixedUpdate.
  /// </summary>
  void OnStartGame(StovePCMatchmakingError error, StovePCMatchmakingStartGame startGame) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);
      return;
    }

    Debug.Log("game started");
    StartGameChecked = true;
  }

  void OnSendLobbyBinarydata(StovePCMatchmakingError error, StovePCMatchmakingSendLobbyBinarydata sendLobbyBinarydata) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log($"Error: {error.result}");
      return;
    }

    Debug.Log($"send done, size = {sendLobbyBinarydata.binarydata.Length}");
    WaitOnSend = true;
  }

  /// <summary>
  /// Handles the SDK's echo of a chat message sent in the current lobby. If the message's target is
  /// the lobby owner and it reads like "/kick 12345", the second space-separated token is compared
  /// with this user's id, and on a match the lobby is left.
  /// </summary>
  void OnEventSendLobbyMessage(StovePCMatchmakingError error, StovePCMatchmakingSendLobbyMessage sendLobbyMessage) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);
      return;
    }

    if (sendLobbyMessage.lobby.ToString() != NetworkHandler.Instance.NowLobby?.Id) return;

    OnChatMessage?.Invoke(NetworkHandler.Instance.NowLobby, new StoveFriend(sendLobbyMessage.toUID, sendLobbyMessage.toNickname), sendLobbyMessage.message);
    if (sendLobbyMessage.toUID == NetworkHandler.Instance.NowLobby.Owner.Id && sendLobbyMessage.message.StartsWith("/kick")) {
      var splitted = sendLobbyMessage.message.Split(' ');
      if (splitted.Length < 2) return;
      if (splitted[1] == SDK.Matchmaking.Id.ToString()) {
        NetworkHandler.Instance.LeaveLobby();
      }
    }
  }

  /// <summary>
  /// Raises OnChatMessage for messages in the current lobby. A "/kick &lt;id&gt;" message from the
  /// owner whose id token equals this user's id makes this client leave the lobby.
  /// </summary>
  void OnEventRecvLobbyMessage(StovePCMatchmakingError error, StovePCMatchmakingRecvLobbyMessage recvLobbyMessage) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);
      return;
    }

    if (recvLobbyMessage.lobby.ToString() != NetworkHandler.Instance.NowLobby?.Id) return;

    OnChatMessage?.Invoke(NetworkHandler.Instance.NowLobby, new StoveFriend(recvLobbyMessage.fromUID, recvLobbyMessage.fromNickname), recvLobbyMessage.message);
    if (recvLobbyMessage.fromUID == NetworkHandler.Instance.NowLobby.Owner.Id && recvLobbyMessage.message.StartsWith("/kick")) {
      var splitted = recvLobbyMessage.message.Split(' ');
      if (splitted.Length < 2) return;
      if (splitted[1] == SDK.Matchmaking.Id.ToString()) {
        NetworkHandler.Instance.LeaveLobby();
      }
    }
  }

  /// <summary>
  /// Splits one received batch into frames and stores each packet by sender and serial for
  /// FixedUpdate. Example: [length 120][120 bytes][length 80][80 bytes] yields packets read at
  /// offsets 4 and 128.
  /// </summary>
  void OnRecvLobbyBinarydata(StovePCMatchmakingError error, StovePCMatchmakingRecvLobbyBinarydata recvLobbyBinarydata) {
    Debug.Log("recv binary data");
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log($"Error: {error.result}");
      return;
    }

    if (NetworkHandler.Instance.NowLobby?.Id != recvLobbyBinarydata.lobby) {
      Debug.Log("lobby not matched");
      return;
    }

    var bf = new BinaryFormatter { Binder = new GameTypeBinder() };

    // A first batch from a sender registers it at serial 0, matching the reset counters of a
    // sender that just created or joined.
    if (!LastSerial.ContainsKey(recvLobbyBinarydata.fromUID))
      LastSerial.Add(recvLobbyBinarydata.fromUID, 0);
    
    for(var ix = 0; ix < recvLobbyBinarydata.binarydata.Length;) {
      var length = BitConverter.ToInt32(recvLobbyBinarydata.binarydata, ix);
      ix += sizeof(Int32);

      using(var stream = new System.IO.MemoryStream(recvLobbyBinarydata.binarydata, ix, length)) {
        var packet = (StovePacket) bf.Deserialize(stream);
        Debug.Log($"serial: {packet.SerialId}");

        ReceiveQueue.Add((recvLobbyBinarydata.fromUID, packet.SerialId), packet);
      }
      
      ix += length;
    }
  }

  /// <summary>
  /// Listeners see OnLobbyMemberLeave before the lobby object drops the member.
  /// </summary>
  void OnUserLeave(StovePCMatchmakingError error, StovePCMatchmakingUserLeave userLeave) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);
      return;
    }

    if (NetworkHandler.Instance.NowLobby == null) return;

    Debug.Log("OnUserLeave");
    OnLobbyMemberLeave?.Invoke(NetworkHandler.Instance.NowLobby, new StoveFriend(userLeave.UID, userLeave.nickname));
    ((StoveLobby) NetworkHandler.Instance.NowLobby).OnLeave(userLeave);
  }

  /// <summary>
  /// Updates to members are applied to the current lobby object, and only when a lobby exists.
  /// </summary>
  void OnEventUpdateLobbyUser(StovePCMatchmakingError error, StovePCMatchmakingUpdateLobbyUser updateLobbyUser) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log($"Error: {error.result}");
      return;
    }

    if (NetworkHandler.Instance.NowLobby == null) return;

    ((StoveLobby) NetworkHandler.Instance.NowLobby).UpdateUser(updateLobbyUser);
  }

  /// <summary>
  /// The lobby's metadata is replaced before OnLobbyDataChanged fires, so listeners read the new
  /// values.
  /// </summary>
  void OnEventUpdateLobbyData(StovePCMatchmakingError error, StovePCMatchmakingUpdateLobbyData updateLobbyData) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log($"Error: {error.result}");
      return;
    }

    if (NetworkHandler.Instance.NowLobby == null) return;

    Debug.Log("lobby data updated");
    ((StoveLobby) NetworkHandler.Instance.NowLobby).UpdateMeta(updateLobbyData.lobbyDataArray);
    OnLobbyDataChanged?.Invoke(NetworkHandler.Instance.NowLobby);
  }

  void OnEventGetLobbyUserList(StovePCMatchmakingError error, StovePCMatchmakingGetLobbyUserList userList) {
  }

  /// <summary>
  /// Listeners see OnLobbyMemberJoined before the lobby object adds the member.
  /// </summary>
  void OnUserJoin(StovePCMatchmakingError error, StovePCMatchmakingUserJoin userJoin) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);
      return;
    }

    if (NetworkHandler.Instance.NowLobby == null) return;

    Debug.Log("OnUserJoin");
    OnLobbyMemberJoined?.Invoke(NetworkHandler.Instance.NowLobby, new StoveFriend(userJoin.UID, userJoin.nickname));
    ((StoveLobby) NetworkHandler.Instance.NowLobby).OnJoin(userJoin);
  }

  /// <summary>
  /// True for failed requests too, since those store null.
  /// </summary>
  public bool IsTaskComplete(int id) {
    return TaskResult.ContainsKey(id);
  }

  /// <summary>
  /// Returns default while the task is pending; otherwise removes the stored result and casts it,
  /// so a wrong T throws InvalidCastException.
  /// </summary>
  public T ConsumeTaskResult<T>(int id) {
    if (!TaskResult.ContainsKey(id)) return default;
    
    var result = TaskResult[id];
    TaskResult.Remove(id);
    return (T) result;
  }

  /// <summary>
  /// Adds each key/value pair as an equality filter before issuing the list request. Unlike the
  /// other requests it returns the bare task id, whose result is a List&lt;ILobby&gt;.
  /// </summary>
  public int RequestLobbyList(List<(string, string)> filters) {
    foreach(var (key, value) in filters) {
      StoveMatchSDK.AddRequestLobbyListFilter(
        key,
        value,
        StovePCMatchmakingComparisonType.Equal);
    }
    StoveMatchSDK.RequestLobbyList(0, 20);

    var id = LastTaskID;
    LastTaskID++;
    RequestLobbyListTasks.Enqueue(id);

    return id;
  }

  /// <summary>
  /// Callbacks with no pending create task are ignored. On success the new lobby becomes current,
  /// this player takes index 0, and team name and logo are published as member data. The serial
  /// counters and receive state are then reset, so this sender starts again at serial 0.
  /// </summary>
  void OnCreateLobby(StovePCMatchmakingError error, StovePCMatchmakingCreateLobby createLobby) {
    if (CreateLobbyTasks.Count == 0) return;
    Debug.Log("create lobby done, " + createLobby.lobby);

    var id = CreateLobbyTasks.Dequeue();
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);

      TaskResult.Add(id, null);
      return;
    }

    var lobby = new StoveLobby(createLobby.lobby);
    TaskResult.Add(id, lobby);
    NetworkHandler.Instance.NowLobby = lobby;
    NetworkHandler.Instance.InLobby = true;
    NetworkHandler.PlayerIndex = 0;
    lobby.SetMemberData("TeamName", CommonStore.Data.TeamName);
    lobby.SetMemberData("TeamSymbol", Convert.ToBase64String(CommonStore.Data.TeamLogo.RawData));

    Debug.Log("Send Serial reset");
    SendSerial = 0;
    SendPacketId = 0;
    LastSerial.Clear();
    ReceiveQueue.Clear();
  }

  /// <summary>
  /// The stored task result is a separate StoveLobby built from the same callback; NowLobby is
  /// replaced only when its id differs from the joined lobby.
  /// </summary>
  void OnJoinLobby(StovePCMatchmakingError error, StovePCMatchmakingJoinLobby joinLobby) {
    if (JoinTasks.Count == 0) return;
    Debug.Log("join lobby");
    var id = JoinTasks.Dequeue();

    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);

      TaskResult.Add(id, null);
      return;
    }

    TaskResult.Add(id, new StoveLobby(joinLobby));
    if (NetworkHandler.Instance.NowLobby?.Id != joinLobby.lobby) NetworkHandler.Instance.NowLobby = new StoveLobby(joinLobby);
    NetworkHandler.Instance.InLobby = true;
    NetworkHandler.Instance.NowLobby.SetMemberData("TeamName", CommonStore.Data.TeamName);
    NetworkHandler.Instance.NowLobby.SetMemberData("TeamSymbol", Convert.ToBase64String(CommonStore.Data.TeamLogo.RawData));
    NetworkHandler.Instance.NowLobby.SetMemberData("CoachHair", CommonStore.Data.CoachHair.ToString());
    NetworkHandler.Instance.NowLobby.SetMemberData("CoachName", CommonStore.Data.CoachName.ToString());
    // A newly joined member starts out not ready.
    NetworkHandler.Instance.NowLobby.SetMemberData("IsReady", "no");

    // Resetting the counters to 0 matches what other members expect from a sender they have not
    // heard from.
    Debug.Log("Send Serial reset");
    SendSerial = 0;
    SendPacketId = 0;
    LastSerial.Clear();
    ReceiveQueue.Clear();
  }

  void OnEventGetLobbyData(StovePCMatchmakingError error, StovePCMatchmakingGetLobbyData getLobbyData) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);
      return;
    }
  }

  void OnEventSetLobbyData(StovePCMatchmakingError error, StovePCMatchmakingSetLobbyData setLobbyData) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log($"Error: {error.result}");
      return;
    }
  }

  /// <summary>
  /// Callbacks with no pending list request are ignored; every returned entry is wrapped as a
  /// StoveLobby.
  /// </summary>
  void OnEventRequestLobbyList(StovePCMatchmakingError error, StovePCMatchmakingRequestLobbyList requestLobbyList) {
    if (RequestLobbyListTasks.Count == 0) return;

    var task = RequestLobbyListTasks.Dequeue();
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message);

      TaskResult.Add(task, null);
      return;
    }

    Debug.Log($"Request lobby done.. offset: {requestLobbyList.pageOffset}, pageCount: {requestLobbyList.pageCount}, count: {requestLobbyList.lobbyDataArray.Length}");

    var result = new List<ILobby>();
    foreach(var lobby in requestLobbyList.lobbyDataArray) {
      result.Add(new StoveLobby(lobby));
    }
    TaskResult.Add(task, result);
  }

  /// <summary>
  /// Only the instance registered as SDK.Matchmaking disconnects and uninitializes the SDK.
  /// </summary>
  public void OnDestroy() {
    if (this == SDK.Matchmaking) {
      StoveMatchSDK.Disconnect();
      StoveMatchSDK.UnInitialize();
    }
  }

  bool Connected = false;

  /// <summary>
  /// A successful connect makes CanMultiplay return true.
  /// </summary>
  void OnEventConnect(StovePCMatchmakingError error) {
    if (error.result != StovePCMatchmakingResult.STOVE_MATCHMAKING_OK) {
      Debug.Log("Error: " + error.message + error.result);
      return;
    }

    Debug.Log("network connect done");
    Connected = true;
  }

  /// <summary>
  /// Compares the UserData of each current member's connection with the player index.
  /// </summary>
  public bool IsConnected(int playerIndex) {
    return NetworkHandler.Instance.NowLobby.Members.Any(m => new StoveConnection(m.Id).UserData == playerIndex);
  }

  public bool IsP2PPacketAvailable() {
    return P2PPackets.Count > 0;
  }

  public IAsyncTask<ILobby> JoinLobbyAsync(string id) {
    StoveMatchSDK.JoinLobby(id, "");
    var taskId = LastTaskID;
    LastTaskID++;
    JoinTasks.Enqueue(taskId);

    return new StoveAsyncTask<ILobby>(this, taskId);
  }

  public void OpenGameInviteOverlay(string id) {
  }

  /// <summary>
  /// Becomes server and clears StartGameChecked until OnStartGame confirms the start, then requests
  /// the game start for the current lobby and clears per-player data.
  /// </summary>
  public void OpenServer(bool isLocal = false) {
    Debug.Log("start game..");
    State = NetworkConnectState.Server;
    StartGameChecked = false;
    StoveMatchSDK.StartGame(NetworkHandler.Instance.NowLobby.Id, "YOUR_GAME_ID", 7195);
    UserData.Clear();
  }

  /// <summary>
  /// Returns null when empty, otherwise the oldest sender and payload.
  /// </summary>
  public (ulong, byte[])? ReadP2PPacket() {
    if (P2PPackets.Count == 0) return null;

    return P2PPackets.Dequeue();
  }

  public void ReceivePacket() {
  }

  /// <summary>
  /// Skips the send queue and chunking: one length-prefixed frame goes out at once. It still takes
  /// a serial, so receivers hold it until earlier serials arrive. Example: if queued chunks 3 and 4
  /// are still waiting and this frame is serial 5, serial 5 is delivered after them.
  /// </summary>
  public void SendP2PPacket(ulong id, byte[] data) {
    var bf = new BinaryFormatter();
    var packet = new StovePacket() {
      Type = StovePacketType.P2P,
      To = id,
      Data = data,
      SerialId = SendSerial++
    };

    using(var memStream = new System.IO.MemoryStream()) {
      bf.Serialize(memStream, packet);
      List<byte> sendData = new List<byte>();
      var rawData = memStream.ToArray();
      sendData.AddRange(BitConverter.GetBytes(rawData.Length));
      sendData.AddRange(rawData);

      StoveMatchSDK.SendLobbyBinarydata(NetworkHandler.Instance.NowLobby.Id, sendData.ToArray(), "");
    }
  }

  /// <summary>
  /// A client stamps its PlayerIndex and sends the packet as Single to the lobby owner. A server
  /// stamps ServerIndex and only publishes the packet locally.
  /// </summary>
  public void SendPacket<T>(T packet) where T : TFMPacket {
    Debug.Log($"state: {NetworkHandler.Instance.State}");
    var bf = new BinaryFormatter();
    using(var memStream = new System.IO.MemoryStream()) {
      if (NetworkHandler.Instance.State == NetworkConnectState.Client) packet.PlayerIndex = NetworkHandler.PlayerIndex;
      bf.Serialize(memStream, packet);
      byte[] data = memStream.ToArray();
      if (NetworkHandler.Instance.State == NetworkConnectState.Client) {
        var packetParam = new StovePacket() {
          Type = StovePacketType.Single,
          To = NetworkHandler.Instance.NowLobby.Owner.Id,
          Data = data
        };

        SendPacketInOpenGame(packetParam);
      }

      if (NetworkHandler.Instance.State == NetworkConnectState.Server) {
        packet.PlayerIndex = ServerIndex;
        SendPacketSelf(packet);
      }
    }
  }

  public void SendPacketSelf<T>(T packet) where T : TFMPacket {
    PacketHandler.Publish(packet);
  }

  /// <summary>
  /// Server only. idx indexes the members other than the owner. A target whose connection UserData
  /// equals ServerIndex gets the packet published locally.
  /// </summary>
  public void SendToClient<T>(uint idx, T packet) where T : TFMPacket {
    if (NetworkHandler.Instance.State != NetworkConnectState.Server) return; 

    var otherId = NetworkHandler.Instance.NowLobby.Members.Where(x => x.Id != NetworkHandler.Instance.NowLobby.Owner.Id).ToList()[(int)idx].Id;
    var link = new StoveConnection(otherId);

    if (link.UserData == ServerIndex) {
      SendPacketSelf(packet);
      return;
    }

    var bf = new BinaryFormatter();
    using(var memStream = new System.IO.MemoryStream()) {
      bf.Serialize(memStream, packet);

      var packetParam = new StovePacket() {
        Type = StovePacketType.Single,
        To = otherId,
        Data = memStream.ToArray()
      };

      SendPacketInOpenGame(packetParam);
    }
  }

  /// <summary>
  /// Server only; ServerIndex is served locally, otherwise the member whose connection UserData
  /// equals playerIndex is looked up and a missing match is logged and dropped.
  /// </summary>
  public void SendToPlayer<T>(int playerIndex, T packet) where T : TFMPacket {
    if (NetworkHandler.Instance.State != NetworkConnectState.Server) return; 

    if (playerIndex == ServerIndex) {
      SendPacketSelf(packet);
      return;
    }

    List<StoveConnection> links = NetworkHandler.Instance.NowLobby.Members.Select(m => new StoveConnection(m.Id)).ToList();
    var idx = links.FindIndex(c => c.UserData == playerIndex);
    if (idx < 0 || idx >= links.Count) {
      Debug.Log("member found failed");
      return;
    }

    SendToClient<T>(links[idx].Id, packet);
  }

  public void SetServerIndex(int idx) {
    ServerIndex = idx;
  }

  /// <summary>
  /// Creates the player's entry on the first key, then adds the pair.
  /// </summary>
  public void SetUserData(int idx, string key, string value) {
    if (!UserData.ContainsKey(idx))
      UserData.Add(idx, new UserData());
    UserData[idx].Add(key, value);
  }

  public bool CanMultiplay() {
    return Connected;
  }

  public bool SupportPrivate => false;
  public bool SupportInviteFriend => false;
}
