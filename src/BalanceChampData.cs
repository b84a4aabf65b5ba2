/*
 * Holds per-champion PatchData plus an optional file name, and moves the whole set as JSON. Init
 * seeds one default patch for each configured champion. The Base64 helpers wrap the JSON in UTF-8
 * Base64, so it fits in a lobby data string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

[Serializable]
public class BalanceChampData
{
    public string FileName;
    public List<PatchData> Champions;
    
    public void Init()
    {
        Champions = new List<PatchData>();
        
        
        List<ChampionInfo> champs = Store.Global.Config.Game.Champions;
        for (int i = 0; i < champs.Count; ++i)
        {
            Champions.Add(new PatchData(champs[i].Name));
        }
    }
    
    public PatchData GetData(string champ)
    {
        // When no entry has that name, the new PatchData that comes back is not added to
        // Champions.
        return Champions.Find(c => c.Name == champ) ?? new PatchData(champ);
    }

    public void InitData(string champ)
    {
        // Removes every entry with this name, duplicates included, and appends a fresh one, so the
        // champion moves to the end of the list.
        Champions.RemoveAll(c => c.Name == champ);
        Champions.Add(new PatchData(champ));
    }

    public static string ToBase64(BalanceChampData data)
    {
        string json = JsonConvert.SerializeObject(data);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
    }
    
    public static BalanceChampData FromBase64(string s)
    {
        string json = Encoding.UTF8.GetString(Convert.FromBase64String(s));
        return JsonConvert.DeserializeObject<BalanceChampData>(json);
    }
}
