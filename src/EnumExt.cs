/*
 * Extension methods that map match positions and play types to localization keys, report text and
 * numeric weights.
 */
using System.Linq;

using UnityEngine;

public static class MatchPositionExt
{
	public static string ToI18nString(this MatchPosition pos)
	{
		switch (pos)
		{
			case MatchPosition.Dealer: return "athlete.position.dealer";
			case MatchPosition.Tanker: return "athlete.position.tanker";
			case MatchPosition.Healer: return "athlete.position.healer";
			// Positions without a key map to an empty string.
			default: return "";
		}
	}

}

public static class PlayTypeExt
{
	/// <summary>
	/// Returns a weight for levels -1, 0 and 1, and a shared weight for any other level. All uses
	/// one value for 1 and above. ONE peaks sharply at level 0 (1.5), while All stays flatter.
	/// Unlisted types weigh 0.
	/// </summary>
	public static float Factor(this PlayType type, int level)
	{
		if (type == PlayType.ONE)
		{
			if (level == -1)
				return 0.2f;
			if (level == 0)
				return 1.5f;
			if (level == 1)
				return 0.5f;

			return 0.4f;
		}
		if (type == PlayType.Balance)
		{
			if (level == -1)
				return 0.3f;
			if (level == 0)
				return 1.0f;
			if (level == 1)
				return 0.7f;
			return 0.5f;
		}

		if (type == PlayType.All)
		{
			if (level == -1)
				return 0.5f;
			if (level == 0)
				return 0.7f;
			return 0.6f;
		}

		return 0f;
	}

	public static string ToReport(this PlayType type)
	{
		// Resolves the localized label through I18n.Info.Table; any other type yields an empty
		// string.
		if (type == PlayType.All)
			return I18n.Info.Table.Get("recruit.scouter.play_type.all");
		if (type == PlayType.ONE)
			return I18n.Info.Table.Get("recruit.scouter.play_type.one");
		if (type == PlayType.Balance)
			return I18n.Info.Table.Get("recruit.scouter.play_type.balance");
		return "";
	}

}
