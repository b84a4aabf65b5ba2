using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The Unity player's part: points the engine at the game's data, builds scenes from the recipes
/// in player/scenes, runs frames on the simulated clock and runs the commands a person types.
/// </summary>
public static class PlayerHost {
	static SceneRecipes recipes;

	/// <summary>The Config asset, read from the data folder's Config.json.</summary>
	public static Config Config { get; private set; }

	/// <summary>
	/// Finds the checkout (from the player's own folder, else the current one), points the streaming
	/// assets at data/ (unless STREAMING_ASSETS_PATH is set), loads the Config and the
	/// scene recipes and hands them to SceneManager. Call after EngineLoop.Reset().
	/// </summary>
	public static void Boot() {
		var root = FindRoot();
		if (Environment.GetEnvironmentVariable("STREAMING_ASSETS_PATH") == null) {
			Application.SetStreamingAssetsPath(Path.Combine(root, "data"));
		}
		var data = Application.streamingAssetsPath;
		var configFile = Path.Combine(data, "Config.json");
		Config = null;
		if (File.Exists(configFile)) {
			Config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(configFile));
			Config.name = "Config";
		} else {
			Debug.LogWarning($"player: no {configFile}");
		}
		recipes = new SceneRecipes(Path.Combine(root, "player", "scenes"), data, Config);
		if (Config) recipes.FillAsset(Config);
		SceneManager.SceneBuilder = recipes.Build;
	}

	static string FindRoot() {
		foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }) {
			for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
				if (Directory.Exists(Path.Combine(dir.FullName, "data")) && Directory.Exists(Path.Combine(dir.FullName, "player", "scenes"))) {
					return dir.FullName;
				}
			}
		}
		throw new DirectoryNotFoundException("player: no checkout (data and player/scenes) above the player or the current folder");
	}

	/// <summary>Loads the scene as SceneManager.LoadScene does and runs frames until its Start methods ran.</summary>
	public static void Load(string scene) {
		SceneManager.LoadScene(scene);
		for (int i = 0; i < 100 && !Application.HasQuit; i++) {
			EngineLoop.Frame();
			if (SceneManager.GetActiveScene().name == scene) break;
		}
	}

	/// <summary>
	/// The active component of that type, as a command finds it; else a hidden one in the active
	/// scene (a button can open a hidden panel).
	/// </summary>
	public static T Find<T>() where T : Object {
		return (T)Find(typeof(T));
	}

	static Object Find(Type type) {
		if (!typeof(Component).IsAssignableFrom(type)) return Object.FindObjectsOfType<Object>().FirstOrDefault(type.IsInstanceOfType);
		return Components().FirstOrDefault(type.IsInstanceOfType);
	}

	// The active components, then every component of the active scene, hidden ones too.
	static IEnumerable<Component> Components() {
		return Object.FindObjectsOfType<Component>().Concat(SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<Component>(true)));
	}

	// The component on the object of that name, or at the end of that path (Parent/Child).
	static Object FindOn(Type type, string path) {
		return Components().FirstOrDefault(c => type.IsInstanceOfType(c) && ("/" + PathOf(c.transform)).EndsWith("/" + path));
	}

	static string PathOf(Transform t) => t.parent ? PathOf(t.parent) + "/" + t.gameObject.name : t.gameObject.name;

	/// <summary>Runs one command line and returns what it printed.</summary>
	public static string Execute(string line) {
		var text = new StringWriter();
		var old = Console.Out;
		Console.SetOut(TextWriter.Synchronized(text));
		try {
			Run(Split(line));
		} catch (Exception e) {
			Console.WriteLine("Error: " + e.Message);
		} finally {
			Console.Out.Flush();
			Console.SetOut(old);
		}
		return text.ToString();
	}

	static List<string> Split(string line) {
		var words = new List<string>();
		var word = new StringBuilder();
		bool quoted = false, any = false;
		foreach (var ch in line ?? "") {
			if (ch == '"') {
				quoted = !quoted;
				any = true;
			} else if (char.IsWhiteSpace(ch) && !quoted) {
				if (any) words.Add(word.ToString());
				word.Clear();
				any = false;
			} else {
				word.Append(ch);
				any = true;
			}
		}
		if (any) words.Add(word.ToString());
		return words;
	}

	static void Run(List<string> words) {
		if (words.Count == 0 || words[0].StartsWith("#")) return;
		switch (words[0]) {
			case "quit":
				Application.Quit();
				return;
			case "show":
				Show();
				return;
			case "wait":
				EngineLoop.Run(words.Count > 1 ? int.Parse(words[1]) : 1);
				return;
			case "press":
				Press(words.Count > 1 ? words[1] : "");
				return;
		}
		if (!words[0].Contains('.')) {
			Console.WriteLine($"Error: unknown command '{words[0]}' (Type.Method [args], press ButtonType, wait N, show, quit)");
			return;
		}
		Call(words[0], words.Skip(1).ToList());
		EngineLoop.Run(1);
	}

	// What a button's listener does: a public method of the scene's active component of that type.
	// Type#Object.Method: the component on the object of that name or path (where a scene has several).
	static void Call(string target, List<string> args) {
		int dot = target.LastIndexOf('.');
		var head = target.Substring(0, dot).Split('#', 2);
		var type = SceneRecipes.FindType(head[0]);
		var name = target.Substring(dot + 1);
		// Type.Field.Method: the object in that field of the component (e.g. typing into one of a
		// form's text fields: NewGamePanel.TeamName.set_text "name").
		Object obj = null;
		int field = target.LastIndexOf('.', dot - 1);
		if (type == null && field > 0 && SceneRecipes.FindType(target.Substring(0, field)) is Type holder && Find(holder) is Object owner && owner) {
			obj = holder.GetField(target.Substring(field + 1, dot - field - 1))?.GetValue(owner) as Object;
			type = obj ? obj.GetType() : null;
		}
		if (type == null || !typeof(Object).IsAssignableFrom(type)) {
			Console.WriteLine($"Error: no component type '{head[0]}'");
			return;
		}
		obj = obj ? obj : head.Length > 1 ? FindOn(type, head[1]) : Find(type);
		if (!obj) {
			Console.WriteLine($"Error: no {type.Name} in the scene");
			return;
		}
		foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == name)) {
			var ps = m.GetParameters();
			if (args.Count > ps.Length || args.Count < ps.Count(p => !p.IsOptional)) continue;
			object[] values;
			try {
				values = ps.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			} catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) {
				continue;
			}
			try {
				var result = m.Invoke(obj, values);
				if (m.ReturnType != typeof(void) && result != null) Console.WriteLine(result);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
			return;
		}
		Console.WriteLine($"Error: {type.Name} has no public {name} taking {args.Count} argument(s) like those");
	}

	/// <summary>A value written in a command or a recipe, as the given type.</summary>
	public static object Convert(string text, Type type) {
		if (type == typeof(string)) return text;
		if (type.IsEnum) return Enum.Parse(type, text, true);
		if (type == typeof(bool)) return bool.Parse(text);
		// Vectors as x,y or x,y,z (an axis input, a position).
		if (type == typeof(Vector2) || type == typeof(Vector3)) {
			var xyz = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
			if (xyz.Length != (type == typeof(Vector2) ? 2 : 3)) throw new FormatException($"'{text}' is not a {type.Name}");
			return type == typeof(Vector2) ? new Vector2(xyz[0], xyz[1]) : new Vector3(xyz[0], xyz[1], xyz[2]);
		}
		// A stored object (an athlete, a team, ...) by its ID, as a list's slot hands it on.
		if (typeof(Savable).IsAssignableFrom(type)) return typeof(Store).GetMethod(nameof(Store.Get)).MakeGenericMethod(type).Invoke(Store.Global, new object[] { int.Parse(text) }) ?? throw new ArgumentException($"no {type.Name} {text}");
		// A scene object's component (a slot) by the object's name or path, as a button's listener hands it on.
		if (typeof(Component).IsAssignableFrom(type)) return FindOn(type, text) ?? throw new ArgumentException($"no {type.Name} on {text}");
		var under = Nullable.GetUnderlyingType(type);
		if (under != null) return Convert(text, under);
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	// A pad or keyboard button through the InputHandler's PlayerInput: down this frame, up the next.
	static void Press(string button) {
		if (!Enum.TryParse(button, true, out ButtonType type) || int.TryParse(button, out _)) {
			Console.WriteLine($"Error: no button '{button}' ({string.Join(", ", Enum.GetNames(typeof(ButtonType)))})");
			return;
		}
		var tagged = GameObject.FindGameObjectWithTag("InputHandler");
		var handler = tagged ? tagged.GetComponent<InputHandler>() : Find<InputHandler>();
		var input = handler ? handler.GetComponent<PlayerInput>() : null;
		if (!input) {
			Console.WriteLine("Error: no InputHandler with a PlayerInput in the scene");
			return;
		}
		input.SendAction(type.ToString(), true);
		EngineLoop.Run(1);
		input.SendAction(type.ToString(), false);
		EngineLoop.Run(1);
	}

	// The active scene's name, then every active label's text in hierarchy order.
	static void Show() {
		var scene = SceneManager.GetActiveScene();
		Console.WriteLine($"[{scene.name}]");
		foreach (var root in scene.GetRootGameObjects()) {
			foreach (var t in root.GetComponentsInChildren<Text>()) {
				if (t.isActiveAndEnabled && !string.IsNullOrWhiteSpace(t.text)) Console.WriteLine(t.text);
			}
		}
	}
}
