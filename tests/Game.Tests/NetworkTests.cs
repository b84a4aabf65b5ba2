using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Steamworks;
using UnityEngine;
using Xunit;

// The network layer between two Steam users of this machine: the host is this process's signed-in
// user with the game's own platform objects; the other end is a second user driven by the test.
[Collection("Engine")]
public class NetworkTests : IDisposable
{
    const ulong HostId = 7001, GuestId = 7002;
    string Dir;

    // The platform object of the title scene (Steam, its matchmaking, GOG) and the NetworkHandler.
    void Host()
    {
        EngineLoop.Reset();
        Dir = PlatformTests.TempDir();
        Application.SetPersistentDataPath(Path.Combine(Dir, "save"));
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", Dir);
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Host");
        Environment.SetEnvironmentVariable("STEAM_USER_ID", HostId.ToString());
        SteamClient.Shutdown();
        // A process signs in once; earlier tests' handlers must not hear this one's events.
        foreach (var t in new[] { typeof(SteamMatchmaking), typeof(SteamFriends), typeof(SteamNetworking) })
            foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
        SDK.Instance = null;
        SDK.Matchmaking = null;
        NetworkHandler.PlayerIndex = 0;
        var go = new GameObject("Steam");
        go.AddComponent<GogGalaxyManager>();
        go.AddComponent<SteamMatchmakingHandler>();
        go.AddComponent<SteamworksHandler>();
        new GameObject("Network").AddComponent<NetworkHandler>();
        EngineLoop.Frame();
    }

    public void Dispose()
    {
        SteamClient.Shutdown();
        foreach (var k in new[] { "PLATFORM_SHARED_DIR", "STEAM_USER_NAME", "STEAM_USER_ID" })
            Environment.SetEnvironmentVariable(k, null);
    }

    static void Until(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            EngineLoop.Frame();
            Thread.Sleep(1);
        }
        Assert.True(done());
    }

    // A 1v1 store on the host: team 0 the host's, team 1 the guest's, one fixture.
    static void SingleMatchStore()
    {
        Store.Global = new Store(new RandomWrapper(1));
        var host = new TeamInfo { LastPlayer = HostId };
        var guest = new TeamInfo { LastPlayer = GuestId };
        Store.Global.Add(host);
        Store.Global.Add(guest);
        Store.Global.Add(new MultiplayData { Type = MultiplayType.SingleMatch });
        Store.Global.Add(new MatchSchedule { BlueTeam = host, RedTeam = guest, NeedWin = 2, PlayerCount = 4 });
    }

    // The guest's client end as SteamMatchmakingHandler.Connect makes it: a relay connection run by
    // its own worker thread.
    (LocalSteamUser, TFMConnectionManager, Thread) Guest()
    {
        var guest = new LocalSteamUser(GuestId, "Guest", Dir);
        var client = guest.Connect<TFMConnectionManager>(HostId, 0);
        var worker = new Thread(() => { try { client.Run(); } catch (ThreadInterruptedException) { } }) { IsBackground = true };
        worker.Start();
        Until(() => SDK.Matchmaking.ConnectedCount == 1);
        return (guest, client, worker);
    }

    [Fact]
    public void PacketsCrossTheSocketsToTheirSubscribedHandlers()
    {
        Host();
        SingleMatchStore();
        var net = NetworkHandler.Instance;
        net.OpenServer();
        var (_, client, worker) = Guest();

        // Server to client: the connection was matched to the guest's team by its Steam id.
        net.SetClientPlayerIndex(SDK.Matchmaking.GetConnectionByIndex(0).Id);
        Until(() => { client.ReceivePacket(); return NetworkHandler.PlayerIndex == 1; });
        NetworkHandler.PlayerIndex = 0;

        // Client to server: the packet reaches MatchFlowHandler stamped with the sender's index.
        MatchFlowHandler.Instance.InitMatchFlow();
        var flow = MatchFlowHandler.Instance.GetStateByTeam(0);
        net.SendToServer(new MatchFlowProcessPacket { Step = (MatchFlowStep.Ready, 0) });
        Assert.Equal(MatchPhase.Tutorial, flow.Phase);
        client.SendPacket(new MatchFlowProcessPacket { Step = (MatchFlowStep.Ready, 0) });
        Until(() => flow.Phase == MatchPhase.Select);
        Assert.Same(flow, MatchFlowHandler.Instance.GetStateByTeam(1));

        // Closing ends the server's worker thread; the guest sees the connection go.
        var serverWorker = (Thread)typeof(SteamMatchmakingHandler).GetField("ServerWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SDK.Matchmaking);
        net.CloseServer();
        Assert.Equal(NetworkConnectState.None, net.State);
        Assert.True(serverWorker.Join(2000));
        Until(() => client.Connection.SendMessage(new byte[1]) == Result.NoConnection);
        worker.Interrupt();
    }
}
