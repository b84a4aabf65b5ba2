// Stand-in for the GOG Galaxy SDK's GogGalaxyManager component: a local user is signed in (name from the
// setting GOG_USER_NAME, default the OS user name, and id from GOG_USER_ID, default derived from the name),
// through the shared folder of LocalPlatformUser, on first use. SetAchievement keeps the achievement in the
// user's achievements.json there, and CopyFileToLocalStorage copies the file into the user's "storage" folder.
using System;
using System.Collections.Generic;
using System.IO;
using LocalPlatform;
using UnityEngine;

public class GogGalaxyManager : MonoBehaviour
{
    public readonly GalaxyStorage Storage;
    public readonly GalaxyStatsAndAchievements StatsAndAchievements;

    public GogGalaxyManager()
    {
        var user = new Lazy<LocalPlatformUser>(() =>
        {
            var (name, id) = LocalPlatformUser.Account("GOG_USER_NAME", "GOG_USER_ID", 46000000000000000UL);
            return new LocalPlatformUser("gog", id, name);
        });
        Storage = new GalaxyStorage { User = user };
        StatsAndAchievements = new GalaxyStatsAndAchievements { User = user };
    }

    public bool IsLoggedOn(bool silent) => true;

    public class GalaxyStorage
    {
        internal Lazy<LocalPlatformUser> User;

        public void CopyFileToLocalStorage(string path)
        {
            var dir = Directory.CreateDirectory(Path.Combine(User.Value.Home, "storage")).FullName;
            File.Copy(path, Path.Combine(dir, Path.GetFileName(path)), true);
        }
    }

    public class GalaxyStatsAndAchievements
    {
        internal Lazy<LocalPlatformUser> User;

        public void SetAchievement(string name)
        {
            var got = User.Value.ReadJson<List<string>>("achievements.json") ?? new List<string>();
            if (got.Contains(name)) return;
            got.Add(name);
            User.Value.WriteJson("achievements.json", got);
        }
    }
}
