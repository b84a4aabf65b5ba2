using System;
using System.Collections.Generic;
using System.Linq;

namespace New {
	/// <summary>How a champion chooses among the enemies it could act on.</summary>
	public enum ActionTargetPolicy {
		Nearest,
		MinHP,
		LiveLong,
	}

	/// <summary>
	/// Breaks the tie between candidate targets by a trait's policy: the nearest, the one with
	/// the least HP, or the one that has lived longest; equal candidates are drawn at random.
	/// </summary>
	public class ActionTargetBreaker {
		public readonly ActionTargetPolicy Policy;
		protected readonly IRandomInterface Rand;

		public ActionTargetBreaker(ActionTargetPolicy policy, IRandomInterface rand) {
			Policy = policy;
			Rand = rand;
		}

		public virtual T Select<T>(IList<T> targets, Func<T, float> distance, Func<T, float> hp, Func<T, float> lifeTime) {
			if (targets.Count == 0) {
				return default(T);
			}
			Func<T, float> key = Policy == ActionTargetPolicy.MinHP ? hp : Policy == ActionTargetPolicy.LiveLong ? (t => -lifeTime(t)) : distance;
			var best = targets.Min(key);
			return targets.Where(t => key(t) == best).ToList().RandomSelect(Rand);
		}
	}

	/// <summary>The timid trait: any candidate at random, never the nearest first.</summary>
	public class ActionTargetChickenBreaker : ActionTargetBreaker {
		public ActionTargetChickenBreaker(IRandomInterface rand) : base(ActionTargetPolicy.Nearest, rand) {
		}

		public override T Select<T>(IList<T> targets, Func<T, float> distance, Func<T, float> hp, Func<T, float> lifeTime) {
			return targets.Count == 0 ? default(T) : targets.RandomSelect(Rand);
		}
	}
}
