/*
 * Runs a multiplayer league day by day, keeping every peer's ready set, waiting-room entries and
 * chat in step. Only the server drives days: each frame in Update, and on each ready packet in
 * OnReady, it checks IsTodayDone and then calls RunNextDay, which advances the date, runs AI for
 * teams with no connected player and sends players to the next scene. Waiting-room moves and chat
 * go to the server as request packets, and the server broadcasts them back as response packets.
 * Every peer then applies those responses to its own Waitings and Chat lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class MultiLeagueHandler : MonoBehaviour
{
    public static MultiLeagueHandler Instance;
    /// <summary>
    /// Static so the packet handlers can read it; the server sets it in Update and clients set it
    /// from PlayerCountPacket.
    /// </summary>
    public static int PlayerCount = 0;
    public MultiLeagueState State;

    /// <summary>
    /// Player indices that have finished the current step; a HashSet, so a repeated ready packet
    /// adds nothing.
    /// </summary>
    public HashSet<int> Ready = new();
    public List<ChatData> Chat = new();
    public List<Waiting> Waitings = new();

    /// <summary>
    /// Keeps one instance across scene loads, and only while the network state is Client or Server;
    /// any other copy destroys itself.
    /// </summary>
    private void Awake()
    {
        if (!NetworkHandler.Instance.State.IsInGame())
        {
            Destroy(gameObject);
            return;
        }

        if (Instance)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// True when every player is ready and either the league is in Manage state or no match today
    /// is still unplayed. Example: PlayerCount 3, Ready {0,1,2} and State Manage gives true; with
    /// only {0,1} it gives false.
    /// </summary>
    private static bool IsTodayDone()
    {
        TodayData todayData = Store.Global.Get<TodayData>(0);

        List<MatchSchedule> todayMatches = Store.Global.Query<MatchSchedule>(s =>
            s.Date.Season == todayData.Time.Season && s.Date.Day == todayData.Time.Day && !s.IsPlaying);

        return Instance.Ready.Count == PlayerCount && (Instance.State == MultiLeagueState.Manage || todayMatches.Count == 0);
    }

    private void Update()
    {
        if (NetworkHandler.Instance.State != NetworkConnectState.Server) return;

        MultiplayData data = Store.Global.Get<MultiplayData>(0);
        if (data.Type != MultiplayType.League) return;

        // The +1 counts the server itself, which ConnectedCount does not include.
        int newPlayerCount = SDK.Matchmaking.ConnectedCount + 1;
        if (newPlayerCount != PlayerCount)
        {
            PlayerCount = newPlayerCount;
            NetworkHandler.Instance.BroadcastToClient(new PlayerCountPacket { PlayerCount = PlayerCount });
        }

        // Drops ready marks of players who have disconnected, so a departed player cannot hold a
        // count that never matches PlayerCount.
        int removed = Ready.RemoveWhere(r => !NetworkHandler.Instance.IsConnected(r));

        // Broadcasts a copy of the set, so later changes on the server do not alter the packet's
        // set.
        if (removed > 0)
            NetworkHandler.Instance.BroadcastToClient(new ReadyStatePacket { Ready = new HashSet<int>(Ready) });

        if (IsTodayDone()) RunNextDay();
    }

    private void RunMultiAI()
    {
        foreach (TeamInfo team in Store.Global.GetAll<TeamInfo>())
        {
            if (!NetworkHandler.Instance.IsConnected(team.ID)) team.MultiAIProcessDay();
        }
    }

    /// <summary>
    /// Clears the ready and waiting state on the server and on clients before the next step starts.
    /// </summary>
    private void RunNextDay()
    {
        Ready.Clear();
        Waitings.Clear();
        NetworkHandler.Instance.BroadcastToClient(new ReadyStatePacket { Ready = new HashSet<int>(Instance.Ready) });
        NetworkHandler.Instance.BroadcastToClient(new ClearWaitingPacket());
        // After a match day, advances the date, saves and returns everyone to management.
        if (State == MultiLeagueState.Match)
        {
            TodayData.ToNext(new UnityRandom());
            Store.Global.SaveFile();
            State = MultiLeagueState.Manage;
            LoadScene("InGameScene");
            return;
        }

        TodayData todayData = Store.Global.Get<TodayData>(0);

        // Only the low three bits choose the day type; for example, a TodayType of 10 (0b1010)
        // gives 2, a match day.
        switch (todayData.TodayType & 0b111)
        {
            case 2:
                List<MatchSchedule> matches = Store.Global.Query<MatchSchedule>(s =>
                    s.Date.Season == todayData.Time.Season && s.Date.Day == todayData.Time.Day);
                State = MultiLeagueState.Match;

                // AI teams process the day before the match flow starts.
                RunMultiAI();

                MatchFlowHandler.Instance.InitMatchFlow();

                foreach (TeamInfo team in Store.Global.GetAll<TeamInfo>())
                {
                    // A team with a match today goes to MatchScene. Any other team counts as ready
                    // at once and goes to the waiting room.
                    if (matches.Find(m => m.BlueTeam == team || m.RedTeam == team) != null)
                        NetworkHandler.Instance.SendToPlayer(team.ID, new ChangeScenePacket { SceneName = "MatchScene" });
                    else
                    {
                        Instance.Ready.Add(team.ID);
                        EnterWaiting(team.ID);
                    }
                }

                break;
            // Type 3 advances the date and shows the season results instead of InGameScene.
            case 3:
                TodayData.ToNext(new UnityRandom());
                Store.Global.SaveFile();
                State = MultiLeagueState.Manage;
                LoadScene("SeasonResultScene");
                break;
            // Ordinary days advance the date, save, then run the AI before returning to
            // InGameScene.
            default:
                TodayData.ToNext(new UnityRandom());
                Store.Global.SaveFile();
                State = MultiLeagueState.Manage;
                RunMultiAI();
                LoadScene("InGameScene");
                break;
        }
    }

    private void LoadScene(string scene)
    {
        NetworkHandler.Instance.BroadcastToClient(new ChangeScenePacket { SceneName = scene }, withmine: true);
    }


    /// <summary>
    /// Sends one player to the wait room and announces their spawn point to all peers, with x in
    /// [-40, 105] and y in [-55, -30].
    /// </summary>
    private static void EnterWaiting(int playerIndex)
    {
        float x = UnityEngine.Random.Range(-40f, 105f);
        float y = UnityEngine.Random.Range(-55f, -30f);
        NetworkHandler.Instance.SendToPlayer(playerIndex, new ChangeScenePacket { SceneName = "WaitRoomScene" });
        NetworkHandler.Instance.BroadcastToClient(new WaitingEnterPacket { ID = playerIndex, X = x, Y = y }, withmine: true);
    }

    [SubscribePacket]
    public static void OnWaitingEnter(WaitingEnterPacket packet)
    {
        Instance.Waitings.Add(new Waiting { PlayerIndex = packet.ID, Pos = new Vector2(packet.X, packet.Y) });
    }

    /// <summary>
    /// The server relays a move request as a response broadcast; each peer then updates its own
    /// entry in OnWaitingMoveResponse.
    /// </summary>
    [SubscribePacket]
    public static void OnWaitingMove(WaitingMovePacket packet)
    {
        NetworkHandler.Instance.BroadcastToClient(new WaitingMoveResponsePacket
        {
            ID = packet.PlayerIndex,
            X = packet.X,
            Y = packet.Y
        }, withmine: true);
    }

    [SubscribePacket]
    public static void OnWaitingMoveResponse(WaitingMoveResponsePacket packet)
    {
        // Move updates for a player with no waiting entry are ignored.
        Waiting target = Instance.Waitings.Find(w => w.PlayerIndex == packet.ID);
        if (target == null) return;

        target.Pos = new Vector2(packet.X, packet.Y);
    }

    [SubscribePacket]
    public static void OnWaitingMoveState(WaitingMoveStatePacket packet)
    {
        NetworkHandler.Instance.BroadcastToClient(new WaitingMoveStateResponsePacket
        {
            ID = packet.PlayerIndex,
            IsMove = packet.IsMove
        }, withmine: true);
    }

    [SubscribePacket]
    public static void OnWaitingMoveStateResponse(WaitingMoveStateResponsePacket packet)
    {
        Waiting target = Instance.Waitings.Find(w => w.PlayerIndex == packet.ID);
        if (target == null) return;

        target.IsMoving = packet.IsMove;
    }

    [SubscribePacket]
    public static void OnClearWaitingPacket(ClearWaitingPacket packet)
    {
        Instance.Waitings.Clear();
    }

    /// <summary>
    /// Only the server accepts a ready packet, and only when the packet's state matches the current
    /// league state. Stale packets from an earlier step are dropped.
    /// </summary>
    [SubscribePacket]
    public static void OnReady(EndLeagueScenePacket packet)
    {
        if (Instance.State != packet.State || NetworkHandler.Instance.State != NetworkConnectState.Server) return;
        Instance.Ready.Add(packet.PlayerIndex);
        NetworkHandler.Instance.BroadcastToClient(new ReadyStatePacket { Ready = new HashSet<int>(Instance.Ready) });

        // The last player to become ready starts the next step; anyone else waits in the wait
        // room.
        if (IsTodayDone())
        {
            Instance.RunNextDay();
            return;
        }
        EnterWaiting(packet.PlayerIndex);
    }

    [SubscribePacket]
    public static void OnPlayerCount(PlayerCountPacket packet)
    {
        PlayerCount = packet.PlayerCount;
    }

    /// <summary>
    /// Clients replace their whole ready set with the server's copy.
    /// </summary>
    [SubscribePacket]
    public static void OnReadyState(ReadyStatePacket packet)
    {
        Instance.Ready = packet.Ready;
    }

    /// <summary>
    /// The server relays chat so every peer adds the same message through OnChatResponse.
    /// </summary>
    [SubscribePacket]
    public static void OnChat(ChatPacket packet)
    {
        NetworkHandler.Instance.BroadcastToClient(new ChatResponsePacket
        {
            Data = new ChatData
            {
                PlayerIndex = packet.PlayerIndex,
                Text = packet.Text
            }
        }, withmine: true);
    }

    [SubscribePacket]
    public static void OnChatResponse(ChatResponsePacket packet)
    {
        Instance.Chat.Add(packet.Data);
    }
}
