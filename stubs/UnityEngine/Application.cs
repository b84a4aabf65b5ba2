// Stand-in for Unity's Application, PlayerPrefs, Debug, JsonUtility and SystemLanguage.
// Settings (environment): PERSISTENT_DATA_PATH (default ./UserData), STREAMING_ASSETS_PATH (default
// ./StreamingAssets), APP_VERSION (default 1.0.0), SYSTEM_LANGUAGE (a SystemLanguage name, default
// English). PlayerPrefs live in PlayerPrefs.json in persistentDataPath. Debug writes to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian,
        Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
        SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown,
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Application
    {
        static string s_DataPath, s_StreamingPath;
        public static bool isPlaying => true;
        public static bool HasQuit { get; internal set; }
        public static string version => Environment.GetEnvironmentVariable("APP_VERSION") ?? "1.0.0";
        public static string streamingAssetsPath => s_StreamingPath ??
            Environment.GetEnvironmentVariable("STREAMING_ASSETS_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("SYSTEM_LANGUAGE"), true, out SystemLanguage l) ? l : SystemLanguage.English;

        public static string persistentDataPath
        {
            get
            {
                s_DataPath ??= Path.GetFullPath(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "UserData");
                Directory.CreateDirectory(s_DataPath);
                return s_DataPath;
            }
        }

        // Host-facing: moves persistentDataPath (PlayerPrefs are read again from the new folder).
        public static void SetPersistentDataPath(string path)
        {
            s_DataPath = Path.GetFullPath(path);
            PlayerPrefs.Reset();
        }

        // Host-facing: where the streaming assets are (the player points it at the game's data folder).
        public static void SetStreamingAssetsPath(string path) => s_StreamingPath = Path.GetFullPath(path);

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Logged(string msg, string trace, LogType type) => logMessageReceived?.Invoke(msg, trace, type);

        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is ignored, and nothing stops running afterwards, whereas Unity shuts the
        /// player down; a second call does nothing because HasQuit is already set.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (HasQuit) return;
            HasQuit = true;
            Engine.SendAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }
    }

    public class PlayerPrefs
    {
        static Dictionary<string, object> s_Prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_Prefs != null) return s_Prefs;
                s_Prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        s_Prefs[p.Name] = p.Value.Type switch
                        {
                            JTokenType.Integer => (object)p.Value.Value<int>(),
                            JTokenType.Float => p.Value.Value<float>(),
                            _ => p.Value.Value<string>(),
                        };
                return s_Prefs;
            }
        }

        static T Get<T>(string key, T def) => Prefs.TryGetValue(key, out var v) && v is T t ? t : def;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";

        public static void Save()
        {
            if (s_Prefs == null) return;
            var o = new JObject();
            foreach (var kv in s_Prefs) o[kv.Key] = JToken.FromObject(kv.Value);
            File.WriteAllText(FilePath, o.ToString());
        }

        internal static void Reset() => s_Prefs = null;
    }

    public class Debug
    {
        static void Write(LogType type, string msg)
        {
            var prefix = type switch { LogType.Warning => "Warning: ", LogType.Log => "", LogType.Exception => "Exception: ", _ => "Error: " };
            Console.Out.WriteLine(prefix + msg);
            // Listeners always receive an empty stack trace in this stub, where Unity passes one.
            Application.Logged(msg, "", type);
        }

        static string Str(object message) => message?.ToString() ?? "Null";
        public static void Log(object message) => Write(LogType.Log, Str(message));
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message));
        public static void LogError(object message) => Write(LogType.Error, Str(message));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString());
    }

    // Unity's JsonUtility reads public fields and [SerializeField] fields, never properties.
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            /// <summary>
            /// Fields are gathered from the type and each base class below object, whatever
            /// attributes the field's own type carries, whereas Unity's JsonUtility leaves out
            /// fields whose class or struct is not marked [Serializable].
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                for (var b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) list.Add(f);
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                // Every gathered field is made writable, readonly ones included, whereas Unity's
                // serializer skips readonly fields.
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_Settings);
    }
}
