/*
 * Keeps all savable game objects in lists keyed by type name, with each object's ID equal to its
 * list index, and persists them to a file together with a preview and a network. Loading reads the
 * preview, the StoreData and the network in that order and then runs Init, which makes the store
 * Store.Global. Saving writes a backup first, then copies it over the main file and sends it to
 * SDK.Instance. Deleted objects keep their slot with ID -1 until AddFirst reuses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Banpick;
using UnityEngine;

public class Store {
	/// <summary>
	/// Null for in-memory stores, which makes SaveFile() throw.
	/// </summary>
	private readonly string path;
	public StoreData Data;
	public const string Ext = "tfm";
	public const string MultiExt = "mtfm";

	public IRandomInterface Rand;

	private INewNetwork Network;
	public Config Config { get; }

	public static Store Global { get; set; }

	public string AppVersion => Data.AppVersion;

	/// <summary>
	/// No Config or path is set here, so Init calls on savables receive a null Config.
	/// </summary>
	public Store(IRandomInterface rand) {
		path = null;
		Data = new StoreData();
		Network = new MultiNetwork();
		Rand = rand;
	}

	public Store(StoreData data, IRandomInterface rand) {
		Data = data;
		Network = new MultiNetwork();
		Rand = rand;
	}

	public void Reset() {
		Data.Data = new Dictionary<string, List<Savable>>();
		Network = new MultiNetwork();
	}

	public void SoftResetNetwork() {
	}

	/// <summary>
	/// Empties three lists but keeps their keys; types that were never stored are skipped.
	/// </summary>
	public void TestReset() {
		Data.Data.GetValueOrDefault(nameof(Competition))?.Clear();
		Data.Data.GetValueOrDefault(nameof(LeagueInfo))?.Clear();
		Data.Data.GetValueOrDefault(nameof(MatchSchedule))?.Clear();
	}

	public Store(Config config, string filePath, IRandomInterface rand, bool loadFrom = true) {
		Config = config;
		path = filePath;
		Data = new StoreData();
		Rand = rand;

		// Returns before Init, so Global is not set to this store.
		if (!loadFrom) {
			return;
		}

		if (!FileHandler.Exists(path)) {
			Data = new StoreData();
			Network = new MultiNetwork();
			Init();
			return;
		}

		// If the main file cannot be read, the backup from the last SaveFile is copied over it and
		// loaded; a second failure goes to the caller.
		try {
			LoadData(path);
		} catch {
			FileHandler.Copy(filePath + "_backup", path, true);
			LoadData(path);
		}
	}

	private void LoadData(string loadPath) {
		Debug.Log("load data.. " + loadPath);

		var formatter = new BinaryFormatter { Binder = new GameTypeBinder() };
		using (var stream = FileHandler.OpenRead(loadPath)) {
			// The first object is the SavePreview, which is skipped here; resetting LoadTime makes
			// play time count from this load.
			formatter.Deserialize(stream);
			Data = (StoreData) formatter.Deserialize(stream);
			Data.LoadTime = DateTime.Now;
			try {
				// A missing or unreadable network leaves a fresh MultiNetwork.
				Network = (MultiNetwork) formatter.Deserialize(stream);
			} catch {
				Network = new MultiNetwork();
			}

			Init();
		}
	}

	public static void SyncFile(string name) {
		try {
			// Keeps the local file when it is at least as new as the cloud copy; errors are
			// logged, never thrown.
			if (FileHandler.Exists(name) && FileHandler.GetLastWriteTime(name) >= SDK.Instance.FileTime(name)) {
				return;
			}

			FileHandler.WriteAllBytes(name, SDK.Instance.ReadFile(name));
		} catch (Exception e) {
			Debug.LogError("cloud file " + name + "  Sync error");
			Debug.LogError(e);
		}
	}

	public static SavePreview ReadPreview(string path) {
		using (var stream = FileHandler.OpenRead(path)) {
			var formatter = new BinaryFormatter { Binder = new GameTypeBinder() };
			// Only the first object is read, so a save list can show previews without loading the
			// game.
			return (SavePreview) formatter.Deserialize(stream);
		}
	}

	public static StoreData Read(string path) {
		using (var stream = FileHandler.OpenRead(path)) {
			var formatter = new BinaryFormatter { Binder = new GameTypeBinder() };
			formatter.Deserialize(stream);
			return (StoreData) formatter.Deserialize(stream);
		}
	}

	private void Init() {
		Global = this;
		if (Count<AIGrowthData>() == 0) {
			Add(new AIGrowthData());
		}
		
		if (Count<BanpickModeData>() == 0) {
			Add(new BanpickModeData());
		}
		
		// Rebuilds the patch order from saved data when PatchOrderData exists, using a default
		// UnityRandom.
		Get<PatchOrderData>(0)?.InitPatchOrder(Get<TodayData>(0), Get<GamePlusData>(0), Config.Game, default(UnityRandom));
		foreach (var pair in Data.Data) {
			foreach (var value in pair.Value) {
				value?.Init(Config, this);
			}
		}

		CheckUpgrade();
	}

	public void InitEntry() {
		foreach (var pair in Data.Data) {
			foreach (var value in pair.Value) {
				value?.Init(Config, this);
			}
		}
	}

	void CheckUpgrade() {
	}

	public void Set<T>(int id, T newData) where T : Savable {
		if (!Data.Data.ContainsKey(typeof(T).Name)) {
			return;
		}

		if (id < 0) {
			return;
		}

		var list = Data.Data[typeof(T).Name];
		// Pads with nulls up to id: a list of 3 with id 5 gains three nulls, then index 5 is
		// replaced. Unknown types and negative ids are ignored.
		while (list.Count <= id) {
			list.Add(null);
		}

		newData.ID = id;
		newData.Init(Config, this);
		list[id] = newData;
	}

	public void SaveFile() {
		if (string.IsNullOrEmpty(path))
			throw new InvalidOperationException();

		SaveFile(path);
	}

	private SavePreview GetPreview() {
		var todayData = Get<TodayData>(0);
		var userTeam = Get<TeamInfo>(0);
		var result = userTeam.Participating.GetMatchResult(userTeam);

		return new SavePreview() {
			Symbol = userTeam.Symbol,
			CustomLogo = userTeam.CustomLogo,
			Name = userTeam.Name,
			Year = todayData.Time.Season,
			LeagueLevel = userTeam.Participating.Info.Level,
			Rank = userTeam.Participating.GetRank(userTeam),
			Win = result.Win,
			Lose = result.Lose,
			SetDiff = result.WinSet - result.LoseSet,
			Gold = todayData.Gold,
			LoadTime = Data.LoadTime,
			PlayTimeSecond = Data.PlayTimeSecond,
		};
	}

	public void SaveFile(string name) {
		// Example: loaded at 10:00 and saved at 10:05 adds 300 seconds. LoadTime is reset so the
		// next save adds only the time since then.
		Data.PlayTimeSecond += (long) (DateTime.Now - Data.LoadTime).TotalSeconds;
		Data.LoadTime = DateTime.Now;
		string temp = name + "_backup";

		MemoryStream memStream = new MemoryStream();
		var formatter = new BinaryFormatter();
		// The order matters, because ReadPreview and LoadData expect the preview, then StoreData,
		// then the network.
		formatter.Serialize(memStream, GetPreview());
		formatter.Serialize(memStream, Data);
		formatter.Serialize(memStream, Network);
		var data = memStream.ToArray();
		memStream.Close();

		// The main file is only overwritten by copying a fully written backup, which the
		// constructor restores from when loading fails.
		FileHandler.WriteAllBytes(temp, data);
		FileHandler.Copy(temp, name, true);
		SDK.Instance.WriteFile(name, FileHandler.ReadAllBytes(temp));
	}

	public T Get<T>(int ID = 0) where T : Savable {
		if (!Data.Data.ContainsKey(typeof(T).Name)) {
			return default(T);
		}

		var list = Data.Data[typeof(T).Name];
		if (ID < 0 || ID >= list.Count) {
			return default(T);
		}

		// Null for unknown types, out-of-range IDs, null slots or entries of another type; entries
		// marked deleted are still returned.
		return list[ID] as T;
	}

	public int Count<T>() where T : Savable {
		if (!Data.Data.ContainsKey(typeof(T).Name)) {
			return 0;
		}

		return Data.Data[typeof(T).Name].Count;
	}

	public int Count<T>(Func<T, bool> predicate) where T : Savable, new() {
		var name = typeof(T).Name;
		if (!Data.Data.ContainsKey(name)) {
			return 0;
		}

		var list = Data.Data[name];
		int count = 0;
		for (int i = 0; i < list.Count; i++) {
			var v = Get<T>(i);
			if (predicate(v)) {
				count += 1;
			}
		}

		return count;
	}

	public List<T> GetAll<T>() where T : Savable {
		if (!Data.Data.ContainsKey(typeof(T).Name)) {
			return new List<T>();
		}

		return Data.Data[typeof(T).Name].AsEnumerable().Select(v => v as T).ToList();
	}

	public void AddRecursive<T>(T value) where T : Savable {
		RefSerializer serializer = new RefSerializer(Data.Data);
		serializer.Build(value);
	}

	public void Delete<T>(T value) where T : Savable {
		if (!Data.Data.ContainsKey(typeof(T).Name)) {
			return;
		}

		var list = Data.Data[typeof(T).Name];
		if (value.ID < 0 || value.ID >= list.Count) {
			return;
		}

		// Only marks the entry. The slot stays so later IDs don't shift, and AddFirst can refill
		// it.
		value.ID = -1;
	}

	public void AddFirst<T>(T value) where T : Savable {
		var name = typeof(T).Name;
		if (!Data.Data.ContainsKey(name)) {
			Data.Data.Add(name, new List<Savable>());
		}

		var list = Data.Data[name];
		for (var i = 0; i < list.Count; i++) {
			// Null slots are skipped; only an entry marked -1 is reused.
			if (list[i]?.ID == -1) {
				list[i] = value;
				value.Init(Config, this);
				value.ID = i;
				return;
			}
		}
		Add(value);
	}

	public void Add<T>(T value) where T : Savable {
		var name = typeof(T).Name;
		if (!Data.Data.ContainsKey(name)) {
			Data.Data.Add(name, new List<Savable>());
		}

		Data.Data[name].Add(value);
		// Init runs before ID is set, so it sees the object's previous ID.
		value.Init(Config, this);
		value.ID = Data.Data[name].Count - 1;
	}
	
	public void Add<T>(List<T> values) where T : Savable {
		var name = typeof(T).Name;
		if (!Data.Data.ContainsKey(name)) {
			Data.Data.Add(name, new List<Savable>());
		}

		// Drops values already stored at their own ID, for example an object with ID 2 that is
		// list[2]; the rest are appended and renumbered.
		values = values.Where(v => v.ID < 0 || v.ID >= Data.Data[name].Count || Data.Data[name][v.ID] != v).ToList();
		
		var prevCount = Data.Data[name].Count;
		Data.Data[name].AddRange(values);
		for (var i = prevCount; i < Data.Data[name].Count; i++) {
			Data.Data[name][i].Init(Config, this);
			Data.Data[name][i].ID = i;
		}
	}

	public void Clear<T>() {
		var name = typeof(T).Name;
		// Removing the key makes Count return 0 and Get return null for this type.
		Data.Data.Remove(name);
	}

	public T QuerySingle<T>(Func<T, bool> predicate) where T : Savable {
		var name = typeof(T).Name;
		if (!Data.Data.ContainsKey(name)) {
			return default(T);
		}
		var list = Data.Data[name];
		for (int i = 0; i < list.Count; i++) {
			var v = Get<T>(i);
			if (predicate(v)) {
				return v;
			}
		}
		return default(T);
	}

	public List<T> Query<T>(Func<T, bool> predicate) where T : Savable, new() {
		var result = new List<T>();
		var name = typeof(T).Name;
		if (!Data.Data.ContainsKey(name)) {
			return result;
		}

		var list = Data.Data[name];
		for (int i = 0; i < list.Count; i++) {
			var v = Get<T>(i);
			if (predicate(v)) {
				result.Add(v);
			}
		}

		return result;
	}

	public bool UseNewAI {
		get {
			if (NetworkHandler.Instance.State.IsInGame()) {
				return true;
			}

			// Being in a network game, a non-Normal difficulty (a missing GamePlusData counts as
			// Normal) or a user team in a Tournament selects the new AI; TeamInfo 0 must exist
			// here.
			return (Get<GamePlusData>(0)?.Difficulty ?? GameDifficulty.Normal) != GameDifficulty.Normal ||
			       Get<TeamInfo>(0).Participating is Tournament;
		}
	}

	public INewNetwork GetNetwork(int idx) {
		if (!(UseNewAI)) {
			return Network;
		}

		// A new PredictionModel is created on each call; only the old AI gets the stored network.
		return new Banpick.ML.PredictionModel();
	}

	private List<Banpick.PickInfo> GetPick(Game game, TeamType team) {
		List<Banpick.PickInfo> result = new List<PickInfo>();
		foreach (var v in game.FindChampions((Champion c) => c.Team == team)) {
			result.Add(new PickInfo(v.Athlete, v.InfoIndex));
		}

		return result;
	}

	public void AdjustNetwork(int idx, Game game, TeamType my) {
		var bluePick = GetPick(game, TeamType.Blue);
		var redPick = GetPick(game, TeamType.Red);
		// Only a stored network that implements IModel is trained, using both teams' picks, scores
		// and strategies.
		if (Network is IModel model) {
			model.Fit(bluePick, redPick, game.BlueScore, game.RedScore, game.BlueStrategy, game.RedStrategy);
		}
	}
}
