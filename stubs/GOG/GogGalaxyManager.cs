// Stand-in for the GOG Galaxy SDK's GogGalaxyManager component: no Galaxy client runs here, so nobody is
// signed in. IsLoggedOn answers false, and storage and achievement calls fail the way the SDK fails for a
// user who is not signed in: with an exception saying so.
using System;
using UnityEngine;

public class GogGalaxyManager : MonoBehaviour
{
    public readonly GalaxyStorage Storage = new GalaxyStorage();
    public readonly GalaxyStatsAndAchievements StatsAndAchievements = new GalaxyStatsAndAchievements();

    public bool IsLoggedOn(bool silent) => false;

    static Exception NotSignedIn(string call) => new InvalidOperationException($"GOG Galaxy {call}: no user is signed in");

    public class GalaxyStorage
    {
        public void CopyFileToLocalStorage(string path) => throw NotSignedIn("CopyFileToLocalStorage");
    }

    public class GalaxyStatsAndAchievements
    {
        public void SetAchievement(string name) => throw NotSignedIn("SetAchievement");
    }
}
