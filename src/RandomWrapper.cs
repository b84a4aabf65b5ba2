using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The source of chance the game's rules draw from. Range over ints excludes max, over floats
/// includes it (Unity's rule).
/// </summary>
public interface IRandomInterface {
	int Range(int min, int max);
	float Range(float min, float max);
	void Shuffle<T>(List<T> list);
}

/// <summary>
/// A seeded source, so a draft or a match can be replayed from its seed.
/// </summary>
public class RandomWrapper : IRandomInterface {
	private readonly Random random;

	public RandomWrapper(int seed) {
		random = new Random(seed);
	}

	public static IRandomInterface Create() {
		return new RandomWrapper(Environment.TickCount);
	}

	public int Range(int min, int max) {
		return max <= min ? min : random.Next(min, max);
	}

	public float Range(float min, float max) {
		return min + (float) random.NextDouble() * (max - min);
	}

	public void Shuffle<T>(List<T> list) {
		ListExt.Shuffle(list, Range);
	}
}

/// <summary>
/// Draws from UnityEngine.Random; a struct, so default(UnityRandom) works as well as new.
/// </summary>
public struct UnityRandom : IRandomInterface {
	public int Range(int min, int max) {
		return UnityEngine.Random.Range(min, max);
	}

	public float Range(float min, float max) {
		return UnityEngine.Random.Range(min, max);
	}

	public void Shuffle<T>(List<T> list) {
		ListExt.Shuffle(list, UnityEngine.Random.Range);
	}
}

public static class ListExt {
	public static void Shuffle<T>(List<T> list, Func<int, int, int> range) {
		for (var i = list.Count - 1; i > 0; i--) {
			var j = range(0, i + 1);
			(list[i], list[j]) = (list[j], list[i]);
		}
	}

	public static int RandomSelectIndex<T>(this IList<T> list, IRandomInterface rand) {
		return rand.Range(0, list.Count);
	}

	// For the files that draw with Unext's UnityRandom.
	public static int RandomSelectIndex<T>(this IList<T> list, Unext.Core.RandomExt.UnityRandom rand) {
		return rand.Range(0, list.Count);
	}

	public static T RandomSelect<T>(this IList<T> list, IRandomInterface rand) {
		return list[list.RandomSelectIndex(rand)];
	}

	public static float Max<T>(IEnumerable<T> source, Func<T, float> selector) {
		return source.Select(selector).DefaultIfEmpty(0).Max();
	}
}
