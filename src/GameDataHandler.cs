/*
 * On Awake, creates the process-wide Store once from the inspector Config, the saved
 * "RecentPlaying" preference and a new random source.
 */
using Samoyed;
using UnityEngine;

public class GameDataHandler : MonoBehaviour
{
    public Config Config;

    void Awake()
    {
        // Guard keeps an existing Store when a later scene loads another GameDataHandler.
        if (Store.Global == null)
        {
            Store.Global = new Store(
                Config,
                FileHandler.GetPrefsString("RecentPlaying", ""),
                RandomWrapper.Create(),
                true
            );
        }
    }
}
