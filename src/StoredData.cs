using System;
using System.Collections.Generic;
using UnityEngine;

// Records a career keeps under its own kind; no state of their own is read by the game yet.
[Serializable]
public class KeepData : Savable {
}

[Serializable]
public class UIData : Savable {
}

/// <summary>
/// The names the player gave athletes, by name token ("`12"); laid over the language's names
/// when the career is loaded or started.
/// </summary>
[Serializable]
public class NameData : Savable {
	public Dictionary<string, string> Names = new Dictionary<string, string>();

	public override void Init(Config config, Store store) {
		I18n.Info.Table.SetRenames(Names);
	}
}

/// <summary>How often a champion was picked, for the season's news.</summary>
[Serializable]
public class PickbanData {
	public string Name;
	public int Count;
}

/// <summary>
/// A team logo: the PNG bytes that are saved and sent through lobbies, and the sprite made
/// from them (not saved).
/// </summary>
[Serializable]
public class CustomLogoData {
	public byte[] RawData;
	[NonSerialized]
	private Sprite logo;

	public Sprite Logo {
		get {
			if (logo == null && RawData != null) {
				UpdateTexture(RawData);
			}
			return logo;
		}
	}

	public CustomLogoData() {
	}

	public CustomLogoData(byte[] rawData) {
		UpdateTexture(rawData);
	}

	public CustomLogoData(Sprite sprite) {
		UpdateTexture(sprite);
	}

	public void UpdateTexture(byte[] rawData) {
		RawData = rawData;
		var texture = new Texture2D(2, 2);
		texture.LoadImage(rawData);
		logo = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}

	public void UpdateTexture(Sprite sprite) {
		logo = sprite;
		// Blank art (a sprite without a texture) gives a blank image.
		RawData = sprite == null ? null : (sprite.texture ?? new Texture2D(2, 2)).EncodeToPNG();
	}
}

/// <summary>Letter case by the invariant (English) rules, whatever the player's culture.</summary>
public static class StringExt {
	public static string ToEnUpper(this string s) {
		return s.ToUpperInvariant();
	}

	public static char ToEnUpper(this char c) {
		return char.ToUpperInvariant(c);
	}

	public static string ToEnLower(this string s) {
		return s.ToLowerInvariant();
	}
}
