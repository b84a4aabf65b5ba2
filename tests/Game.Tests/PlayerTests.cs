/*
 * Tests that boot a headless player host, drive it with text commands such as "wait", "press",
 * "show" and "quit", and check the engine, Steam, prefs and UI state that result. Boot clears the
 * engine's static singletons and the Steam environment, points the save folder at a fresh
 * temporary directory and collects every error or exception logged. The first test follows a
 * title-screen session from cloud sync to quit. The second builds a scene from recipe text files
 * and checks the fields they fill. Dispose shuts Steam down and clears the variables Boot set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// xUnit runs tests that share a collection one after another, which these need because they share
/// static engine state.
/// </summary>
[Collection("Engine")]
public class PlayerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so each test ends with
    /// no Steam client and none of the three variables that Boot sets.
    /// </summary>
    public void Dispose()
    {
        SteamClient.Shutdown();
        foreach (var name in new[] { "PLATFORM_SHARED_DIR", "STEAM_USER_NAME", "STEAM_USER_ID" })
            Environment.SetEnvironmentVariable(name, null);
    }

    /// <summary>
    /// Each call creates a new folder with a unique name, with the GUID written as 32 hex digits
    /// and no hyphens.
    /// </summary>
    internal static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"))).FullName;

    // A fresh engine, save folder and Steam user; returns the errors and exceptions logged.
    internal static List<string> Boot(string steamDir = null)
    {
        // Clears state left by an earlier boot, so the singletons and the store asserted below
        // come from this boot only.
        EngineLoop.Reset();
        SteamClient.Shutdown();
        SDK.Instance = null;
        SDK.Matchmaking = null;
        Store.Global = null;
        Application.SetPersistentDataPath(PlayerTests.TempDir());
        // With no directory given, the shared Steam folder is a new, empty temporary one.
        Environment.SetEnvironmentVariable("PLATFORM_SHARED_DIR", steamDir ?? PlayerTests.TempDir());
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Tester");
        Environment.SetEnvironmentVariable("STEAM_USER_ID", "76561198000000042");
        var errors = new List<string>();
        // Only errors and exceptions are collected, not warnings or plain logs.
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(msg); };
        PlayerHost.Boot();
        return errors;
    }

    [Fact]
    public void TitleSignsInSetsThePrefsPlaysTheDemoAndShowsTheCredits()
    {
        var dir = PlayerTests.TempDir();
        // The user folder uses the same id that Boot puts in STEAM_USER_ID.
        var cloud = Path.Combine(dir, "steam", "users", "76561198000000042", "remote");
        Directory.CreateDirectory(cloud);
        File.WriteAllBytes(Path.Combine(cloud, "cloud.tfm"), new byte[] { 1, 2, 3 });
        var errors = Boot(dir);

        PlayerHost.Load("TitleScene");
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
        Assert.Same(PlayerHost.Find<SteamworksHandler>(), SDK.Instance);
        Assert.True(SDK.Instance.CanMultiplay());
        Assert.Equal("Tester", SDK.Matchmaking.Name);
        // Synced from the cloud before the title counted the saves for New Game+.
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "cloud.tfm")));
        Assert.Equal("en", FileHandler.GetPrefsString("Language"));
        Assert.Equal(1, FileHandler.GetPrefsInt("NewGamePlus"));
        Assert.NotNull(Store.Global);

        PlayerHost.Execute("wait 60");
        var demo = PlayerHost.Find<TitleGameRunner>();
        Assert.True(demo.IsPlay);
        // Counts only views that are still alive and carry a ChampionView.
        Assert.Equal(8, demo.EntityViews.Count(v => v && v.GetComponent<ChampionView>()));
        // The champions move as the game's worker thread hands its frames over.
        var places = demo.EntityViews.Select(v => v.transform.localPosition).ToList();
        // Polls for up to 60 seconds of wall time, advancing one frame at a time and sleeping 10
        // ms so the worker thread can hand frames over, and stops once any of the first eight
        // positions changes.
        var until = System.DateTime.Now.AddSeconds(60);
        while (System.DateTime.Now < until && places.SequenceEqual(demo.EntityViews.Take(8).Select(v => v.transform.localPosition)))
        {
            PlayerHost.Execute("wait 1");
            System.Threading.Thread.Sleep(10);
        }
        Assert.NotEqual(places, demo.EntityViews.Take(8).Select(v => v.transform.localPosition));

        var title = PlayerHost.Find<TitleHandler>();
        // Before X is pressed, the credits text must not be in the rendered output.
        Assert.DoesNotContain(I18n.Info.Table.Get("credit[0].header"), PlayerHost.Execute("show"));
        PlayerHost.Execute("press X");
        var shown = PlayerHost.Execute("show");
        Assert.StartsWith("[TitleScene]", shown);
        Assert.Contains(I18n.Info.Table.Get("credit[0].header"), shown);
        Assert.Contains(I18n.Info.Table.Get("credit[0].contents[0]"), shown);
        Assert.Same(title.Credit.GetComponent<CanvasGroup>(), Samoyed.UI.FocusStack.Top);
        // The credits' prefabs stay assets: their copies are in the scene, they are not.
        Assert.False(title.Credit.HeaderPrefab.activeInHierarchy);
        Assert.DoesNotContain(title.Credit.HeaderPrefab, SceneManager.GetActiveScene().GetRootGameObjects());

        // ESC closes the credits and pops the focus back to the title's buttons.
        PlayerHost.Execute("press ESC");
        Assert.False(title.Credit.gameObject.activeSelf);
        Assert.Same(title.Buttons, Samoyed.UI.FocusStack.Top);
        Assert.DoesNotContain(I18n.Info.Table.Get("credit[0].header"), PlayerHost.Execute("show"));

        // A button's call on a hidden panel; B/ESC hands the focus back to the title's buttons.
        PlayerHost.Execute("MultiplayerButtons.Open");
        var multi = PlayerHost.Find<MultiplayerButtons>();
        Assert.True(multi.isActiveAndEnabled);
        Assert.Same(title.MultiButtons, Samoyed.UI.FocusStack.Top);
        PlayerHost.Execute("press B");
        Assert.False(multi.gameObject.activeSelf);
        Assert.Same(title.Buttons, Samoyed.UI.FocusStack.Top);

        // The errors list is checked last, so any error logged at any point in the session fails
        // the test.
        PlayerHost.Execute("quit");
        Assert.True(Application.HasQuit);
        Assert.Empty(errors);
    }

    // The recipe's lines as the jobs' scenes use them: shared scene objects, counts, values, links,
    // prefabs kept out of the scene, components that come with a type.
    [Fact]
    public void RecipesFillTheFieldsAsTheSceneWould()
    {
        Boot();
        var dir = PlayerTests.TempDir();
        // The Hub checks below show that the lines in _all.txt also reach this scene: the tagged
        // Input object supplies hub.Input, and NewsPanel is created under the hub, inactive, with
        // a CanvasGroup.
        File.WriteAllText(Path.Combine(dir, "_all.txt"), "root Input tag=InputHandler: PlayerInput InputHandler\nNewsPanel inactive: CanvasGroup\n");
        File.WriteAllText(Path.Combine(dir, "Hub.txt"), string.Join("\n",
            "root InGame inactive: InGameManager", "InGameManager.HousePrefab count=3: GamingHouse",
            "InGameManager.MatchScene = MatchScene", "InGameManager.FirstSelected = @InGame/Main", "@InGame/RoundLabel.text = round"));
        // Replacing the builder makes Load build Hub from the recipe files in dir.
        SceneManager.SceneBuilder = new SceneRecipes(dir, Application.streamingAssetsPath, PlayerHost.Config).Build;
        PlayerHost.Load("Hub");

        var hub = PlayerHost.Find<InGameManager>();
        Assert.False(hub.gameObject.activeSelf);
        Assert.Same(GameObject.FindWithTag("InputHandler").GetComponent<InputHandler>(), hub.Input);
        Assert.Same(PlayerHost.Config, hub.Config);
        Assert.Same(PlayerHost.Config.TeamLogo, hub.LogoConfig);
        // count=3 gives three GamingHouse copies, each inactive and with no parent.
        Assert.Equal(3, hub.HousePrefab.Count);
        Assert.All(hub.HousePrefab, p => Assert.True(p.GetComponent<GamingHouse>() && !p.activeInHierarchy && p.transform.parent == null));
        Assert.Equal("MatchScene", hub.MatchScene);
        // The recipe never sets SeasonResultScene, so it stays an empty string.
        Assert.Equal("", hub.SeasonResultScene);
        // "@InGame/Main" names a scene object by its path, and the field receives that object's
        // GameObject.
        Assert.Same(hub.Main.gameObject, hub.FirstSelected);
        Assert.Equal("round", hub.RoundLabel.text);
        Assert.Same(hub.transform, hub.NewsPanel.transform.parent);
        Assert.False(hub.NewsPanel.gameObject.activeSelf);
        Assert.NotNull(hub.NewsPanel.GetComponent<CanvasGroup>());
    }
}
