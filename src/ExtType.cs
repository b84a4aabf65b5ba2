/*
 * Serializable value types for athlete data. ExpValue keeps one raw experience count and derives
 * stat and champion levels from the growth curves in the global config, so its level readings
 * follow whatever that config holds. AthleteStat combines two ExpValue stats with a per-champion
 * experience list, which it re-sorts by raw experience, descending, after each change. The
 * remaining types are small records and helpers for serialization, localization keys and randomly
 * generated looks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZeroFormatter;

[Serializable]
[ZeroFormattable]
public struct ExpValue
{
	public ExpValue(int exp) : this() => Exp = exp;

	[IgnoreFormat]
	public int Stat { get => Store.Global.Config.Growth.Stat.GetStat(Exp); }
	[IgnoreFormat]
	public int Champ { get => Store.Global.Config.Growth.Champ.GetStat(Exp); }

    /// <summary>
    /// Fraction of the way from the current stat level's threshold to the next one. If those
    /// thresholds were 100 and 150, an Exp of 120 gives 0.4. Exp below the threshold counts as 0.
    /// </summary>
    [IgnoreFormat]
    public float StatExp
    {
        get {
				int stat = Stat;
				int levelExp = NeedStatExp(stat);
				int nextLevelExp = NeedStatExp(stat + 1);

				return (float)(Math.Max(Exp, levelExp) - levelExp) / (nextLevelExp - levelExp);
			}
	}

    [IgnoreFormat]
    public float ChampExp
    {
        get {
				int champ = Champ;
				int levelExp = NeedChampExp(champ);
				int nextLevelExp = NeedChampExp(champ + 1);

				return (float)(Math.Max(Exp, levelExp) - levelExp) / (nextLevelExp - levelExp);
			}
	}

	/// <summary>
	/// The only serialized member; every level reading is computed from it.
	/// </summary>
	[Index(0)]
	public int Exp { get; private set; }

	public static ExpValue ByStatValue(int value) => new ExpValue(NeedStatExp(value));
	public static ExpValue ByChampValue(int value) => new ExpValue(NeedChampExp(value));

	static int NeedStatExp(int value)
		=> Store.Global.Config.Growth.Stat.GetExp(value);
	static int NeedChampExp(int value)
		=> Store.Global.Config.Growth.Champ.GetExp(value);

	/// <summary>
	/// Sets Exp to exactly the threshold of the target level, so any partial progress toward the
	/// next level is dropped.
	/// </summary>
	public void AddStat(int delta = 1)
        => Exp = NeedStatExp(Stat + delta);

    public void AddChamp(int delta = 1)
        => Exp = NeedChampExp(Champ + delta);

    /// <summary>
    /// Clamped so that experience never goes below 0.
    /// </summary>
    public void AddExp(int exp) => Exp = Math.Max(0, Exp + exp);
}

[Serializable]
[ZeroFormattable]
public struct AthleteStat : ICloneable
{
    /// <summary>
    /// Null Exp counts as 0.
    /// </summary>
    [IgnoreFormat] public int Sum => Attack.Stat + Defence.Stat + (Exp == null ? 0 : Exp.Aggregate(0, (l, r) => l + r.Value.Champ));
	/// <summary>
	/// Divides the same total as Sum by 6, however many champion entries exist.
	/// </summary>
	[IgnoreFormat] public float Average => (Attack.Stat + Defence.Stat + (Exp == null ? 0 : Exp.Aggregate(0, (l, r) => l + r.Value.Champ))) / 6f;

    [Index(0)] public ExpValue Attack;
    [Index(1)] public ExpValue Defence;
	[Index(2)] public List<ChampionExp> Exp;
	[Index(3)] public int NewChampExp;

    public int GetExp(string name)
    {
	    // Sorts the list in place before searching, so even a read reorders the entries.
	    SortExp();
		var idx = Exp.FindIndex(e => e.Name == name);

		if (idx == -1)
			return 0;

		return Exp[idx].Value.Champ;
    }

	public ChampionExp GetRawExp(string name)
	{
		return Exp.Find(x => x.Name == name);
	}

	public void RemoveChampionExp(string champ)
		=> Exp.RemoveAll(c => c.Name == champ);

	/// <summary>
	/// Adds to an existing entry or appends a new one. Both paths re-sort, so indexes held by
	/// callers may stop pointing at the same champion.
	/// </summary>
	public void AddChampionExp(string champ, int exp)
	{
		var idx = Exp.FindIndex(e => e.Name == champ);

		if(idx != -1)
        {
			AddChampionExp(idx, exp);
			return;
        }

		Exp.Add(new ChampionExp(champ, new ExpValue(exp)));

		SortExp();
	}

    void AddChampionExp(int index, int exp)
    {
        // If ChampionExp is a value type, the indexer returns a copy, so the changed entry must be
        // written back.
        var target = Exp[index]; 
		target.Value.AddExp(exp);

		Exp[index] = target;

		SortExp();
	}

		/// <summary>
		/// Raises the champion level by delta through ExpValue.AddChamp, which resets Exp to that
		/// level's exact threshold.
		/// </summary>
		public void AddChampionValue(int index, int delta)
		{
			var target = Exp[index];
			target.Value.AddChamp(delta);

			Exp[index] = target;

			SortExp();
		}

		public void SortExp()
	{
		Exp.Sort((l, r) => r.Value.Exp.CompareTo(l.Value.Exp));
	}

	/// <summary>
	/// The entries are copied into a new list, so adding or removing entries on the clone leaves
	/// this list untouched.
	/// </summary>
	public object Clone()
	{
		return new AthleteStat
		{
			Attack = Attack,
			Defence = Defence,
			NewChampExp = NewChampExp,
			Exp = new List<ChampionExp>(Exp)
		};
	}
}

public static class AthleteBelongExt
{
	public static string ToKey(this AthleteBelong belong)
	{
		switch (belong)
		{
			case AthleteBelong.FirstTeam: return "athlete.belong.first_team";
			case AthleteBelong.Academy: return "athlete.belong.academy";
			// Any other value throws instead of returning a key.
			default: throw new InvalidOperationException();
		}
	}
}

[Serializable]
public class StatPoint
{
    /// <summary>
    /// A snapshot of an athlete's stats, tagged with the season and day it was taken.
    /// </summary>
    public int Season;
    public int Day;
    public AthleteStat Stat;
}

[Serializable]
[ZeroFormattable]
public struct AthleteLooks
{
    [Index(0)]
    public int Hair;

    [Index(1)]
    public int TopColor;

    [Index(2)]
    public int PantsColor;

    [Index(3)]
    public int BootsColor;

    [Index(4)]
    public int HairColor;

    [Index(5)]
    public int FaceTatoo;

    [Index(6)]
    public int Necklace;

    [Index(7)]
    public int Glasses;

    public static AthleteLooks CreateRandom(HairConfig config, IRandomInterface rand)
    {

        // Each optional feature first rolls for index 0: a 1% chance for hair, 80% for tattoo and
        // glasses, and 50% for necklace. Otherwise an index from 1 upward is drawn using a config
        // list count.
        int hair = rand.Range(0f, 1f) < 0.01f ? 0 : rand.Range(1, config.Hairs.Count - 1);
        int tatoo = rand.Range(0f, 1f) < 0.8f ? 0 : rand.Range(1, config.Tatoos.Count - 1);
        int glasses = rand.Range(0f, 1f) < 0.8f ? 0 : rand.Range(1, config.Glasses.Count - 1);
        int necklace = rand.Range(0f, 1f) < 0.5f ? 0 : rand.Range(1, config.Glasses.Count - 1);
        return new AthleteLooks
        {
            Hair = hair,
            TopColor = rand.Range(0, config.Tops.Count - 1),
            PantsColor = rand.Range(0, config.Pants.Count - 1),
            BootsColor = rand.Range(0, config.Boots.Count - 1),
            HairColor = rand.Range(0, config.HairColors.Count - 1),
            FaceTatoo = tatoo,
            Glasses = glasses,
            Necklace = necklace,

        };
    }
}
