/*
 * Holds the set of enabled champion indices, which is read from lobby data as JSON. Init enables
 * every configured champion, and Toggle flips one index in or out.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class UsingChampData
{
    public string FileName;
    public List<int> Champions = new List<int>();

    public void Init()
    {
        Champions = new List<int>();
        for (int i = 0; i < Store.Global.Config.Game.Champions.Count; i++)
        {
            Champions.Add(i);
        }
    }

    public int GetCount(ChampionCategory category)
    {
        return Champions.Count((int id) => Store.Global.Config.Game.GetChampion(id).Category == category);
    }

    public bool IsUsed(int id)
    {
        return Champions.Contains(id);
    }

    public bool IsUsed(string name)
    {
        return Champions.Contains(Store.Global.Config.Game.GetChampionIndex(name));
    }

    public void Toggle(int id)
    {
        if (IsUsed(id))
        {
            // Toggle appends new indices at the end, so the list order follows toggle history.
            Champions.Remove(id);
        }
        else
        {
            Champions.Add(id);
        }
    }
}
