/*
 * Stores sponsor entries, each with a key, a logo and items, plus condition ranges for each
 * difficulty. Conditions roll from the Hard, Normal or Easy range chosen by level. GetRandomKeys
 * draws keys until it holds the requested number of distinct ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Store;

[Serializable]
public class SponserItem {
    public int Type;
    public int ID;
}

[Serializable]
public class SponserConfigData {
    public string Key;
    public Sprite Logo;
    public List<SponserItem> Items;
}

[Serializable]
public class SponserConditionConfigData {
    public string Key;
    public RangeInfo Hard;
    public RangeInfo Normal;
    public RangeInfo Easy;
    
    public float GetFloat(int level) {
        // Level 2 is hard and 1 is normal; any other value, negatives included, falls to easy.
        return level == 2 ? Hard.RandomFloat(Global.Rand) : level == 1 ? Normal.RandomFloat(Global.Rand) : Easy.RandomFloat(Global.Rand);
    }

    public int GetInt(int level) {
        return level == 2 ? Hard.RandomInt(Global.Rand) : level == 1 ? Normal.RandomInt(Global.Rand) : Easy.RandomInt(Global.Rand);
    }
}

[CreateAssetMenu (fileName = "SponserConfig", menuName = "Config/SponserConfig")]
public class SponserConfig : ScriptableObject {
    public List<SponserConfigData> Data;
    public List<SponserConditionConfigData> RewardData;

    public Sprite GetLogo(string key) {
        // A key with no entry yields a null logo.
        return Data.Find(s=>s.Key == key)?.Logo;
    }

    public string GetRandomKey() {
        return Data.RandomSelect(new UnityRandom()).Key;
    }

    public List<string> GetRandomKeys(int count) {
        var set = new HashSet<string>();
        // The set drops repeated draws, so count must not exceed the number of distinct keys in
        // Data, or the loop never ends.
        while(set.Count < count) {
            set.Add(GetRandomKey());
        }
        return set.ToList();
    }
}
