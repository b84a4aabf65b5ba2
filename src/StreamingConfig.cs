/*
 * Sets the numbers for a streaming session: the success chance per difficulty plus a stat bonus,
 * the option value per type and difficulty, and a reward range. League level, fans and the number
 * of streams already run that day shape the reward. Chat nicknames come from a text asset that is
 * split into lines on first use and kept in memory.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Store;

[System.Serializable]
public class StreamingOptionValues {
    public RangeInfo Easy;
    public RangeInfo Normal;
    public RangeInfo Hard;
}

[CreateAssetMenu (fileName = "StreamingConfig", menuName = "DataConfig/StreamingConfig")]
public class StreamingConfig : ScriptableObject {
    public List<int> DefaultReward;
    public List<RangeInfo> DonationReward;

    public float FanCoef;
    public float StatCoef;
    
    public float EntertainerDonationCoef;
    public float EntertainerFanIncCoef;

    public List<StreamingOptionValues> Options;

    public RangeInfo EasyProb;
    public RangeInfo NormalProb;
    public RangeInfo HardProb;

    public TextAsset NickStrings;
    public List<Color> NickColors;

    [System.NonSerialized]
    private string[] Nicks;

    public string RandomNick {
        get {
            BuildNick();
            return Nicks.RandomSelect(new UnityRandom());
        }
    }
    
    public int GetProb(IRandomInterface rand, Athlete info, int type, int difficulty) {
        if(type == 0) {
            // Type 0 always succeeds.
            return 100;
        }
        // For example, attack 40, defence 60 and a StatCoef of 0.1 add 10 points of chance.
        var statCoef = Mathf.RoundToInt ((info.Attack + info.Defence) * StatCoef);
        if (difficulty == 0) {
            return EasyProb.RandomInt(rand) + statCoef;
        } else if (difficulty == 1) {
            return NormalProb.RandomInt(rand) + statCoef;
        } else if (difficulty == 2) {
            return HardProb.RandomInt(rand) + statCoef;
        }
        return 0;
    }
    public int GetValue(IRandomInterface rand, int type, int difficulty) {
        if (difficulty == 0) {
            return Options[type].Easy.RandomInt(rand);
        } else if (difficulty == 1) {
            return Options[type].Normal.RandomInt(rand);
        } else if (difficulty == 2) {
            return Options[type].Hard.RandomInt(rand);
        }
        return 0;
    }

    public RangeInfo GetReward(int index, Athlete info, int prob) {
        var level = Global.Get<TeamInfo>(index).Participating.Info.Level;
        // With StreamingCount 1 the coefficient is 1, with 2 it is 0.5, and from 3 on it stays at
        // 0.25.
        var coef = Mathf.Max(0.25f, Mathf.Pow(0.5f, Global.Get<TodayData>(index).StreamingCount - 1));
        var fanCoef = Mathf.RoundToInt(Mathf.Sqrt(info.Fan) * FanCoef);
        var reward = Mathf.RoundToInt(coef * (DefaultReward[level] + fanCoef));
        var res = new RangeInfo();
        if(prob == 100) {
            res.Min = res.Max = reward;
            return res;
        }
        // prob must not be 0. With a reward of 100 and prob 50, the reward becomes 200, Min is 200
        // * 95 / 100 = 190 and Max is 200 * 115 / 100 = 230; higher chances narrow the range.
        reward = reward * 100 / prob;
        res.Min = reward * (90 + prob / 10) / 100;
        res.Max = reward * (120 - prob / 10) / 100;
        return res;

    }

    private void BuildNick() {
        if(Nicks != null) {
            return;
        }
        // Each line loses a trailing carriage return, and empty lines are dropped.
        Nicks = NickStrings.text.Split('\n').Select(s=>s.TrimEnd('\r')).Where(s=>s != "").ToArray();
    }
}
