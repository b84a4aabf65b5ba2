using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>The loaded language: its table, and how many athlete names it holds.</summary>
public class I18nInfo {
	public string Language;
	public I18nTable Table;

	public int NameCount => Table.Names.Count;

	public static implicit operator bool(I18nInfo info) {
		return (object) info != null;
	}
}

/// <summary>
/// The language chosen in the "Language" pref, read from i18n/&lt;language&gt;.json under the
/// streaming assets (English when that language has no file); reloaded when the pref changes.
/// </summary>
public static class I18n {
	private static I18nInfo info;

	public static I18nInfo Info {
		get {
			var language = FileHandler.GetPrefsString("Language", "en");
			if (info == null || info.Language != language) {
				info = Load(language);
				var renames = Store.Global?.Get<NameData>(0);
				if (renames != null) {
					info.Table.SetRenames(renames.Names);
				}
			}
			return info;
		}
	}

	private static I18nInfo Load(string language) {
		var dir = Path.Combine(Application.streamingAssetsPath ?? "", "i18n");
		var path = Path.Combine(dir, language + ".json");
		if (!File.Exists(path)) {
			path = Path.Combine(dir, "en.json");
		}
		var table = File.Exists(path)
			? I18nTable.FromJson(File.ReadAllText(path))
			: new I18nTable(new Dictionary<string, string>(), new List<string>());
		return new I18nInfo { Language = language, Table = table };
	}
}

/// <summary>
/// A text to be built from a key. When the key is not in the table and strict is off, the key
/// is taken as the raw text itself (labels may hold plain text with slots).
/// </summary>
public class I18nString {
	private readonly string key;
	private readonly I18nTable table;
	private readonly bool strict;

	public I18nString(string key, I18nTable table, bool strict = true) {
		this.key = key;
		this.table = table;
		this.strict = strict;
	}

	public string Build() {
		return Build(null);
	}

	public string Build(Dictionary<string, string> param) {
		if (key == null) {
			return "";
		}
		return strict || table.Has(key) ? table.Get(key, param) : table.Format(key, param);
	}
}
