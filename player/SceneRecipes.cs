using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// What the scenes hold, read from player/scenes/*.txt (the format is described at the top of
/// _all.txt), and the builder that makes a scene from it as Unity loads a scene file: the root
/// objects with their components, then every serialized field the scene would have set.
/// </summary>
public class SceneRecipes {
	class Spec {
		public readonly List<Type> Components = new List<Type>();
		public string Name, Tag, Platform, Parent;
		public bool Inactive, Prefab, None;
		public int Count;
	}

	class Recipe {
		public readonly List<Spec> Roots = new List<Spec>();
		public readonly Dictionary<(Type, string), Spec> Fields = new Dictionary<(Type, string), Spec>();
		public readonly Dictionary<Type, Spec> Types = new Dictionary<Type, Spec>();
		public readonly Dictionary<(Type, string), string> Values = new Dictionary<(Type, string), string>();
		public readonly List<(string, string, string)> ObjectValues = new List<(string, string, string)>();
	}

	const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Assembly Engine = typeof(Object).Assembly;
	static Dictionary<string, List<Type>> typesByName;

	readonly Dictionary<string, Recipe> scenes = new Dictionary<string, Recipe>();
	readonly Recipe common;
	readonly string dataPath;
	readonly Config config;

	// The scene being built.
	Recipe scene;
	List<Component> rootComponents;
	List<GameObject> roots;
	List<(object, FieldInfo, string)> links;
	GameObject fresh;

	public SceneRecipes(string dir, string dataPath, Config config) {
		this.dataPath = dataPath;
		this.config = config;
		common = Parse(Path.Combine(dir, "_all.txt"));
		foreach (var file in Directory.GetFiles(dir, "*.txt")) {
			var name = Path.GetFileNameWithoutExtension(file);
			if (name != "_all") scenes[name] = Parse(file);
		}
	}

	// ---- reading ----

	/// <summary>A type of the game or the engine, by its name or full name.</summary>
	public static Type FindType(string name) {
		if (typesByName == null) {
			typesByName = new Dictionary<string, List<Type>>();
			foreach (var t in typeof(TitleHandler).Assembly.GetTypes().Concat(Engine.GetTypes())) {
				foreach (var key in new[] { t.Name, t.FullName }.Distinct()) {
					if (!typesByName.TryGetValue(key, out var list)) typesByName[key] = list = new List<Type>();
					list.Add(t);
				}
			}
		}
		if (!typesByName.TryGetValue(name, out var found)) return null;
		if (found.Count > 1) throw new ArgumentException($"'{name}' names several types ({string.Join(", ", found.Select(t => t.FullName))}): write the full name");
		return found[0];
	}

	static Type NeedType(string name, string where) {
		return FindType(name) ?? throw new FormatException($"{where}: no type '{name}'");
	}

	static Recipe Parse(string path) {
		var recipe = new Recipe();
		if (!File.Exists(path)) return recipe;
		var lines = File.ReadAllLines(path);
		for (int i = 0; i < lines.Length; i++) {
			var line = lines[i].Trim();
			var where = $"{Path.GetFileName(path)}:{i + 1}";
			if (line == "" || line.StartsWith("#")) continue;
			int eq = line.IndexOf('=');
			int colon = line.IndexOf(':');
			var head = (colon < 0 ? line : line.Substring(0, colon)).Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (line.StartsWith("@") && eq > 0) {
				var left = line.Substring(1, eq - 1).Trim();
				int dot = left.LastIndexOf('.');
				if (dot < 0) throw new FormatException($"{where}: expected @Root/path.member = value");
				recipe.ObjectValues.Add((left.Substring(0, dot), left.Substring(dot + 1), line.Substring(eq + 1).Trim()));
				continue;
			}
			if (eq > 0 && !line.Substring(0, eq).Trim().Contains(' ') && (colon < 0 || eq < colon)) {
				var (type, field) = Member(line.Substring(0, eq).Trim(), where);
				recipe.Values[(type, field)] = line.Substring(eq + 1).Trim();
				continue;
			}
			var spec = new Spec();
			int first = head[0] == "root" ? 2 : 1;
			foreach (var flag in head.Skip(first)) {
				if (flag == "inactive") spec.Inactive = true;
				else if (flag == "prefab") spec.Prefab = true;
				else if (flag == "none") spec.None = true;
				else if (flag.StartsWith("tag=")) spec.Tag = flag.Substring(4);
				else if (flag.StartsWith("platform=")) spec.Platform = flag.Substring(9);
				else if (flag.StartsWith("in=@")) spec.Parent = flag.Substring(4);
				else if (flag.StartsWith("count=")) spec.Count = int.Parse(flag.Substring(6));
				else throw new FormatException($"{where}: unknown flag '{flag}'");
			}
			if (colon >= 0) {
				foreach (var name in line.Substring(colon + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
					var t = NeedType(name, where);
					if (!typeof(Component).IsAssignableFrom(t)) throw new FormatException($"{where}: '{name}' is not a component");
					spec.Components.Add(t);
				}
			}
			if (head[0] == "root") {
				spec.Name = head.Length > 1 ? head[1] : throw new FormatException($"{where}: a root needs a name");
				recipe.Roots.Add(spec);
			} else if (head[0].Contains('.') && FindType(head[0]) == null) {
				recipe.Fields[Member(head[0], where)] = spec;
			} else {
				recipe.Types[NeedType(head[0], where)] = spec;
			}
		}
		return recipe;
	}

	static (Type, string) Member(string text, string where) {
		int dot = text.LastIndexOf('.');
		if (dot < 0) throw new FormatException($"{where}: expected Type.Field, got '{text}'");
		return (NeedType(text.Substring(0, dot), where), text.Substring(dot + 1));
	}

	// Scene lines first, then the lines for every scene; a field, value or type is looked up on the
	// class and then its bases.
	T Lookup<T>(Type type, Func<Recipe, Type, T> get) where T : class {
		for (var t = type; t != null; t = t.BaseType) {
			var found = (scene == null ? null : get(scene, t)) ?? get(common, t);
			if (found != null) return found;
		}
		return null;
	}

	Spec FieldSpec(Type owner, string field) => Lookup(owner, (r, t) => r.Fields.GetValueOrDefault((t, field)));

	string ValueOf(Type owner, string field) => Lookup(owner, (r, t) => r.Values.GetValueOrDefault((t, field)));

	Spec TypeSpec(Type type) => Lookup(type, (r, t) => r.Types.GetValueOrDefault(t));

	// ---- building ----

	/// <summary>SceneManager.SceneBuilder: makes the named scene's objects.</summary>
	public void Build(string name) {
		if (!scenes.TryGetValue(name, out scene)) {
			Debug.LogError($"player: no recipe for the scene '{name}' (player/scenes/{name}.txt)");
			scene = null;
		}
		roots = new List<GameObject>();
		links = new List<(object, FieldInfo, string)>();
		// The build's platform: the PLAYER_PLATFORM setting (Steam unless it says Stove).
		var platform = Environment.GetEnvironmentVariable("PLAYER_PLATFORM") ?? "Steam";
		var specs = common.Roots.Concat(scene?.Roots ?? new List<Spec>())
			.Where(r => r.Platform == null || r.Platform.Equals(platform, StringComparison.OrdinalIgnoreCase)).ToList();
		var inactive = new List<GameObject>();
		foreach (var spec in specs) {
			var go = new GameObject(spec.Name);
			if (spec.Tag != null) go.tag = spec.Tag;
			bool off = spec.Inactive;
			foreach (var t in spec.Components) off |= Add(go, t);
			roots.Add(go);
			if (off) inactive.Add(go);
		}
		rootComponents = roots.SelectMany(g => g.GetComponents<Component>()).Where(c => !(c is Transform)).ToList();
		foreach (var go in roots) {
			foreach (var c in go.GetComponents<Component>()) Fill(c, go, new List<object> { c }, false);
		}
		foreach (var go in inactive) go.SetActive(false);
		foreach (var (target, field, path) in links) field.SetValue(target, Link(path, field.FieldType));
		for (int i = 0; i < specs.Count; i++) {
			if (specs[i].Parent != null) roots[i].transform.SetParent((Transform)Link(specs[i].Parent, typeof(Transform)), false);
		}
		foreach (var (path, member, value) in common.ObjectValues.Concat(scene?.ObjectValues ?? new List<(string, string, string)>())) {
			SetOn((GameObject)Link(path, typeof(GameObject)), member, value);
		}
	}

	// A value the scene gives one object: the first of its components with that field or property.
	static void SetOn(GameObject go, string member, string value) {
		foreach (var c in go ? go.GetComponents<Component>() : new Component[0]) {
			for (var t = c.GetType(); t != null; t = t.BaseType) {
				var f = t.GetField(member, Declared);
				if (f != null) {
					f.SetValue(c, PlayerHost.Convert(value, f.FieldType));
					return;
				}
				var p = t.GetProperty(member, Declared);
				if (p != null && p.CanWrite) {
					p.SetValue(c, PlayerHost.Convert(value, p.PropertyType));
					return;
				}
			}
		}
		Debug.LogError($"player: no '{member}' on {(go ? go.name : "a missing object")}");
	}

	/// <summary>Fills the Unity object fields of an asset (the Config): prefabs, art, parts.</summary>
	public void FillAsset(object asset) {
		scene = null;
		rootComponents = new List<Component>();
		links = new List<(object, FieldInfo, string)>();
		Walk(asset, new HashSet<object>(ReferenceEqualityComparer.Instance));
	}

	void Walk(object obj, HashSet<object> seen) {
		if (obj == null || obj is string || obj.GetType().IsValueType || !seen.Add(obj)) return;
		if (obj is IList items) {
			foreach (var item in items) Walk(item, seen);
			return;
		}
		foreach (var (t, f) in SerializedFields(obj)) {
			var v = f.GetValue(obj);
			if (typeof(Object).IsAssignableFrom(f.FieldType)) {
				if (v is ScriptableObject so && so) Walk(so, seen);
				else if (!(v is Object o && o) && f.FieldType != typeof(Config)) f.SetValue(obj, Make(f.FieldType, f.Name, FieldSpec(t, f.Name), null, new List<object> { obj }, true));
			} else if (v is IList || v != null && Plain(v.GetType())) {
				Walk(v, seen);
			}
		}
	}

	// Adds a component with what the recipe says goes with its type; true when that keeps the
	// object inactive.
	bool Add(GameObject go, Type type) {
		if (go.GetComponent(type)) return false;
		if (type == typeof(Transform)) return false;
		go.AddComponent(type);
		// A scroll view holds its viewport, content and scrollbar, as Unity's Scroll View does.
		if (go.GetComponent<UnityEngine.UI.ScrollRect>() is UnityEngine.UI.ScrollRect scroll && !scroll.content) {
			scroll.viewport = (RectTransform)new GameObject("Viewport", typeof(RectTransform)).transform;
			scroll.viewport.SetParent(go.transform, false);
			scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
			scroll.content.SetParent(scroll.viewport, false);
			scroll.verticalScrollbar = new GameObject("Scrollbar Vertical").AddComponent<UnityEngine.UI.Scrollbar>();
			scroll.verticalScrollbar.transform.SetParent(go.transform, false);
		}
		var spec = TypeSpec(type);
		if (spec == null) return false;
		bool off = spec.Inactive;
		foreach (var t in spec.Components) off |= Add(go, t);
		if (spec.Tag != null) go.tag = spec.Tag;
		return off;
	}

	// The fields the scene would have saved, with the class (or base) that declares each: public or
	// [SerializeField], not readonly, constant, [NonSerialized] or a delegate; the engine's own left out.
	static IEnumerable<(Type, FieldInfo)> SerializedFields(object obj) {
		for (var t = obj.GetType(); t != null && t != typeof(object) && t.Assembly != Engine; t = t.BaseType) {
			foreach (var f in t.GetFields(Declared)) {
				if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
					&& !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return (t, f);
			}
		}
	}

	static bool Plain(Type t) {
		return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t)
			&& !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(Type.EmptyTypes) != null;
	}

	static Type ElementType(Type t) {
		if (t.IsArray) return t.GetElementType();
		return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
	}

	// Fills the serialized fields of a component or plain object. host: the object new children go
	// under; chain: the objects being filled, outermost first (a field of an enclosing type takes it).
	void Fill(object obj, GameObject host, List<object> chain, bool inPrefab) {
		if (chain.Count > 12) return;
		foreach (var (t, f) in SerializedFields(obj)) FillField(obj, t, f, host, chain, inPrefab);
	}

	void FillField(object obj, Type owner, FieldInfo f, GameObject host, List<object> chain, bool inPrefab) {
		var ft = f.FieldType;
		var spec = FieldSpec(obj.GetType(), f.Name);
		if (spec != null && spec.None) return;
		var value = ValueOf(obj.GetType(), f.Name);
		if (value != null) {
			if (value.StartsWith("@")) links.Add((obj, f, value.Substring(1)));
			else f.SetValue(obj, PlayerHost.Convert(value, ft));
			return;
		}
		var cur = f.GetValue(obj);
		var et = ElementType(ft);
		if (typeof(Object).IsAssignableFrom(ft)) {
			if (!(cur is Object o && o)) f.SetValue(obj, Children(obj.GetType(), f.Name, Make(ft, f.Name, spec, host, chain, inPrefab), chain, inPrefab));
		} else if (et != null) {
			int count = spec?.Count ?? 0;
			var items = new List<object>();
			var file = Path.Combine(dataPath, $"{owner.Name}.{f.Name}.json");
			if (cur is IList old && old.Count > 0) {
				foreach (var item in old) items.Add(item);
			} else if (typeof(ScriptableObject).IsAssignableFrom(et) && File.Exists(file)) {
				foreach (var item in (IList)JsonConvert.DeserializeObject(File.ReadAllText(file), typeof(List<>).MakeGenericType(et))) {
					Walk(item, new HashSet<object>(ReferenceEqualityComparer.Instance));
					items.Add(item);
				}
			} else {
				for (int i = 0; i < count; i++) items.Add(typeof(Object).IsAssignableFrom(et) ? Children(obj.GetType(), f.Name, Make(et, f.Name, spec, host, chain, inPrefab, i), chain, inPrefab) : MakePlain(et, host, chain, inPrefab));
			}
			if (cur == null || items.Count > 0 && ((IList)cur).Count == 0) {
				IList list = ft.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(ft);
				for (int i = 0; i < items.Count; i++) {
					if (ft.IsArray) list[i] = items[i]; else list.Add(items[i]);
				}
				f.SetValue(obj, list);
			}
		} else if (ft == typeof(string)) {
			if (cur == null) f.SetValue(obj, "");
		} else if (cur == null && Plain(ft) && !chain.Any(c => c.GetType() == ft)) {
			f.SetValue(obj, MakePlain(ft, host, chain, inPrefab));
		}
	}

	// "Type.Field/Child[/Grandchild...] [flags]: T1 ...": children of the object just made for that
	// field (of each element for a list), in file order, filled as the field's objects are.
	Object Children(Type owner, string field, Object made, List<object> chain, bool inPrefab) {
		var go = made is GameObject g ? g : made is Component c ? c.gameObject : null;
		if (!go || go != fresh) return made;
		foreach (var recipe in new[] { scene, common }.Where(r => r != null)) {
			foreach (var ((type, name), spec) in recipe.Fields) {
				if (!name.StartsWith(field + "/") || !type.IsAssignableFrom(owner)) continue;
				var path = name.Substring(field.Length + 1);
				int slash = path.LastIndexOf('/');
				var child = new GameObject(path.Substring(slash + 1));
				child.transform.SetParent(slash < 0 ? go.transform : go.transform.Find(path.Substring(0, slash)), false);
				bool off = spec.Inactive;
				foreach (var t in spec.Components) off |= Add(child, t);
				foreach (var comp in child.GetComponents<Component>()) {
					if (!(comp is Transform)) Fill(comp, child, chain.Append(comp).ToList(), inPrefab);
				}
				if (off) child.SetActive(false);
			}
		}
		return made;
	}

	object MakePlain(Type t, GameObject host, List<object> chain, bool inPrefab) {
		if (!Plain(t)) return null;
		var obj = Activator.CreateInstance(t);
		Fill(obj, host, chain.Append(obj).ToList(), inPrefab);
		return obj;
	}

	// A new value for a Unity object field (index: the element of a list).
	Object Make(Type ft, string name, Spec spec, GameObject host, List<object> chain, bool inPrefab, int index = -1) {
		if (ft == typeof(Config)) return config;
		if (typeof(ScriptableObject).IsAssignableFrom(ft)) {
			var part = ConfigPart(ft, name);
			if (part) return part;
			var so = (ScriptableObject)Activator.CreateInstance(ft, true);
			so.name = name;
			Fill(so, null, chain.Append(so).ToList(), true);
			return so;
		}
		if (ft == typeof(TextAsset)) return DataFile(name);
		if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) {
			if (index < 0 && ft != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(ft)) {
				// The scene's one object of a game type a root holds (not a UI widget; prefabs and
				// assets cannot point into a scene), else the enclosing object of that type.
				var shared = rootComponents.Where(ft.IsInstanceOfType).ToList();
				if (shared.Count == 1 && !inPrefab && ft.Assembly != Engine && !typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(ft)) return shared[0];
				var outer = chain.OfType<Component>().LastOrDefault(ft.IsInstanceOfType);
				if (outer) return outer;
			}
			return MakeObject(ft, index < 0 ? name : name + index, spec, host, chain, inPrefab || host == null, name);
		}
		try {
			var art = (Object)Activator.CreateInstance(ft, true);
			art.name = name;
			return art;
		} catch (MissingMethodException) {
			return null;
		}
	}

	// A new object for a GameObject or component field: a prefab asset (a field named *Prefab, one
	// the recipe marks so, or one of an asset), else a child of the host.
	Object MakeObject(Type ft, string name, Spec spec, GameObject host, List<object> chain, bool inPrefab, string field) {
		var types = new List<Type>();
		if (spec != null) types.AddRange(spec.Components);
		// The field's own type unless the recipe names one of its kind (an I18nLabel for a Text).
		if (ft != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(ft) && !ft.IsAbstract && !types.Any(ft.IsAssignableFrom)) types.Insert(0, ft);
		if (ft.IsAbstract && !types.Any(ft.IsAssignableFrom)) {
			Debug.LogWarning($"player: {ft.Name} {field} left empty: the recipe names no {ft.Name} for it");
			return null;
		}
		bool prefab = host == null || spec != null && spec.Prefab || field.EndsWith("Prefab");
		var go = new GameObject(name, ft == typeof(RectTransform) ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
		if (prefab) EngineLoop.MakePrefab(go);
		else go.transform.SetParent(host.transform, false);
		bool off = spec != null && spec.Inactive;
		foreach (var t in types) off |= Add(go, t);
		if (spec?.Tag != null) go.tag = spec.Tag;
		foreach (var c in go.GetComponents<Component>()) {
			if (!(c is Transform)) Fill(c, go, chain.Append(c).ToList(), inPrefab || prefab);
		}
		if (off) go.SetActive(false);
		fresh = go;
		if (ft == typeof(GameObject)) return go;
		return typeof(Transform).IsAssignableFrom(ft) ? go.transform : go.GetComponent(ft);
	}

	Object ConfigPart(Type ft, string name) {
		if (!config) return null;
		var fields = typeof(Config).GetFields().Where(f => f.FieldType == ft).ToList();
		var field = fields.FirstOrDefault(f => f.Name == name) ?? (fields.Count == 1 ? fields[0] : null);
		return field?.GetValue(config) as Object;
	}

	TextAsset DataFile(string name) {
		var file = Directory.Exists(dataPath) ? Directory.GetFiles(dataPath, name + ".*").OrderBy(p => p).FirstOrDefault() : null;
		if (file == null) Debug.LogWarning($"player: no data file {name}.* in {dataPath}");
		return new TextAsset(file == null ? new byte[0] : File.ReadAllBytes(file)) { name = name };
	}

	// "@Root/child/path": that object, or its component of the field's type.
	Object Link(string path, Type ft) {
		var parts = path.Split('/', 2);
		var root = roots.FirstOrDefault(g => g && g.name == parts[0]);
		var t = root && parts.Length > 1 ? root.transform.Find(parts[1]) : root ? root.transform : null;
		if (!t) {
			Debug.LogError($"player: no object '{path}' in the scene");
			return null;
		}
		if (ft == typeof(GameObject)) return t.gameObject;
		return typeof(Transform).IsAssignableFrom(ft) ? t : t.GetComponent(ft);
	}
}
