/*
 * Connects the game to Steam for cloud files, stats and multiplayer checks, with GOG Galaxy used
 * for achievements and a second copy of saves. Awake registers this object as the SDK and its
 * matchmaking handler, starts the Steam client and syncs every cloud file into Store. Update pumps
 * Steam callbacks each frame, and OnApplicationQuit shuts the client down.
 */
using Facepunch.Steamworks;
using Samoyed;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class SteamworksHandler : MonoBehaviour, ISDK
{
    private const uint SteamAppId = 0;

    private GogGalaxyManager Gog;
    private SteamMatchmakingHandler MatchmakingHandler;

    private void Awake()
    {
        // An SDK is already registered, so this duplicate removes itself before touching Steam.
        if (SDK.Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        MatchmakingHandler = GetComponent<SteamMatchmakingHandler>();

        SDK.Instance = this;
        SDK.Matchmaking = MatchmakingHandler;
        DontDestroyOnLoad(gameObject);

        Gog = GetComponent<GogGalaxyManager>();
        try
        {
            Steamworks.SteamClient.Init(SteamAppId, false);

            // Sets a 10 MiB (10 × 1024 × 1024 bytes) send buffer for Steam networking.
            Steamworks.SteamNetworkingUtils.SendBufferSize = 10485760;

            FileHandler.PersistentDataPath = Application.persistentDataPath;
            SyncCloud();
        }
        catch (System.Exception e)
        {
            Debug.Log($"steam loading error : {e}");
            if (!Gog.IsLoggedOn(false)) Application.Quit();
        }
    }
    private void SyncCloud()
    {
        foreach (var name in Steamworks.SteamRemoteStorage.Files)
        {
            Store.SyncFile(name);
        }
    }

    private void Update()
    {
        Steamworks.SteamClient.RunCallbacks();
    }

    private void OnApplicationQuit()
    {
        Steamworks.SteamClient.Shutdown();
    }

    public void DeleteFile(string name)
    {
        try
        {
            Steamworks.SteamRemoteStorage.FileDelete(name);
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Writes to Steam cloud, then has GOG copy the local file with the same name from the
    /// persistent data path. Errors are logged, not thrown.
    /// </summary>
    public void WriteFile(string name, byte[] contents)
    {
        try
        {
            Steamworks.SteamRemoteStorage.FileWrite(name, contents);
            if (Gog.IsLoggedOn(false))
                Gog.Storage.CopyFileToLocalStorage(Path.Combine(Application.persistentDataPath, name));
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// ListFile, ReadFile and FileTime have no try/catch, so Steam errors reach the caller.
    /// </summary>
    public IEnumerable<string> ListFile()
    {
        return Steamworks.SteamRemoteStorage.Files;
    }

    public byte[] ReadFile(string name)
    {
        return Steamworks.SteamRemoteStorage.FileRead(name);
    }

    public void SetAchievement(string name)
    {
        try
        {
            Gog.StatsAndAchievements.SetAchievement(name);
        }
        catch (System.Exception e)
        {
            Debug.Log($"GetAchievement error : {e}");
        }
    }

    public void AddStatInt(string stat, int added)
    {
        try
        {
            Steamworks.SteamUserStats.AddStat(stat, added);
            Steamworks.SteamUserStats.StoreStats();
        }
        catch (System.Exception e)
        {
            Debug.Log($"steam add stat error : {e}");
        }
    }
    /// <summary>
    /// Keeps the larger of the stored and given values; for example, stored 7 and value 5 leave 7.
    /// </summary>
    public void MaxStatInt(string stat, int value)
    {
        try
        {
            int past = Steamworks.SteamUserStats.GetStatInt(stat);
            Steamworks.SteamUserStats.SetStat(stat, Mathf.Max(past, value));
            Steamworks.SteamUserStats.StoreStats();
        }
        catch (System.Exception e)
        {
            Debug.Log($"steam max stat error : {e}");
        }
    }

    public System.DateTime FileTime(string path)
    {
        return Steamworks.SteamRemoteStorage.FileTime(path);
    }

    public bool CanMultiplay()
    {
        return Steamworks.SteamClient.IsLoggedOn && Steamworks.SteamClient.IsValid;
    }
}
