/*
 * Holds profile data shared by all saves, such as team logo and name, coach, the AI team list and
 * custom logos, in one cached CommonStore read lazily from common.data. Save writes that instance
 * back and sends the same bytes to SDK.Instance, and AddLogo shrinks imported images with
 * TextureUtils.Scale into 30x30 PNG logos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Banpick;
using UnityEngine;

public static class TextureUtils {
	/// <summary>
	/// Nearest-neighbour resample: target pixel i reads the source column round((i % targetWidth) /
	/// targetWidth * source.width) and takes its row the same way from i / targetWidth (integer
	/// division). Example: width 30, source 60 wide, i = 31 gives column round(1/30 * 60) = 2.
	/// </summary>
	public static Texture2D Scale(this Texture2D source, int targetWidth, int targetHeight) {
		var result = new Texture2D(targetWidth, targetHeight, source.format, true);

		var targetColors = result.GetPixels(0);
		float incX = 1.0f / targetWidth;
		float incY = 1.0f / targetHeight;

		for (var i = 0; i < targetColors.Length; i++) {
			targetColors[i] = source.GetPixel(
				Mathf.RoundToInt(incX * ((float)i % targetWidth) * source.width),
				Mathf.RoundToInt(incY * Mathf.Floor(i / targetWidth) * source.height));
		}

		result.SetPixels(targetColors, 0);
		result.Apply();
		return result;
	}
}

[Serializable]
public class AITeamData {
	public string Name;
	public CustomLogoData Logo;
}

[Serializable]
public class AITeamListData {
	public string Name;
	public Dictionary<int, AITeamData> Data = new Dictionary<int, AITeamData>();
	/// <summary>
	/// Null for an unknown symbol, so GetSymbol and GetName return null too.
	/// </summary>
	public AITeamData GetData(int symbol) => Data.ContainsKey(symbol) ? Data[symbol] : null;
	public Sprite GetSymbol(int symbol) => GetData(symbol)?.Logo.Logo;
	public string GetName(int symbol) => GetData(symbol)?.Name;

	public void Add(int symbol, string name, CustomLogoData logo) {
		var data = new AITeamData();
		data.Name = name;
		data.Logo = logo;
		// An existing symbol is overwritten, not rejected.
		if (Data.ContainsKey(symbol)) {
			Data[symbol] = data;
		} else {
			Data.Add(symbol, data);
		}
	}
}

[Serializable]
public class CommonStore {
	public bool IsInitProfile;
	public CustomLogoData TeamLogo;
	public string TeamName;
	public int CoachHair;
	public string CoachName;
	public AITeamListData AITeamData;
	public List<CustomLogoData> CustomLogos = new List<CustomLogoData>();
	
	private static CommonStore instance;
	
	public static CommonStore Data {
		get {
			if (instance != null) {
				return instance;
			}

			// Any read or deserialize failure falls back to an empty store, and a null CustomLogos
			// from the file is replaced with an empty list.
			if (FileHandler.Exists("common.data")) {
				try {
					using (var stream = FileHandler.OpenRead("common.data")) {
						var formatter = new BinaryFormatter { Binder = new GameTypeBinder() };
						instance = (CommonStore) formatter.Deserialize(stream);
						if (instance.CustomLogos == null) {
							instance.CustomLogos = new List<CustomLogoData>();
						}
					}
				} catch {
					instance = new CommonStore();
				}
			} else {
				instance = new CommonStore();
			}

			return instance;
		}
	}

	public void AddLogo(string path) {
		var data = File.ReadAllBytes(path);
		var tex = new Texture2D(2, 2);
		// LoadImage resizes the 2x2 placeholder to the decoded image's size.
		tex.LoadImage(data);
		var scaled = tex.Scale(30, 30);
		CustomLogos.Add(new CustomLogoData(scaled.EncodeToPNG()));
		UnityEngine.Object.Destroy(tex);
		UnityEngine.Object.Destroy(scaled);
	}

	public void RemoveLogo(int idx) {
		CustomLogos.RemoveAt(idx);
	}

	public static void Save() {
		string file = "common.data";
		using (var stream = FileHandler.OpenWrite("common.data")) {
			var formatter = new BinaryFormatter();
			formatter.Serialize(stream, Data);
		}
		SDK.Instance.WriteFile(file, FileHandler.ReadAllBytes(file));
	}
}
