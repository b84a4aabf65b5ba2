/*
 * Resolves file names against a settable base directory and delegates reads, writes, copies and
 * deletes to System.IO. It also forwards typed preference reads and writes to Unity PlayerPrefs.
 * PersistentDataPath must be assigned before any path-based call, since Path.Combine throws on a
 * null base. GetFiles instead searches Application.persistentDataPath directly and returns full
 * paths.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Samoyed;
using System.Text;

public class FileHandler
{
    public static string PersistentDataPath;
    /// <summary>
    /// Every file name is relative to PersistentDataPath; an absolute fileName makes Path.Combine
    /// return it unchanged.
    /// </summary>
    private static string GetPath(string fileName) { return Path.Combine(PersistentDataPath, fileName); }
    public static bool Exists(string fileName) { return File.Exists(GetPath(fileName)); }
    /// <summary>
    /// Both src and dest are resolved under the same base directory.
    /// </summary>
    public static void Copy(string src, string dest, bool overwrite) { File.Copy(GetPath(src), GetPath(dest), overwrite); }
    public static Stream OpenRead(string fileName) { return File.OpenRead(GetPath(fileName)); }
    /// <summary>
    /// File.OpenWrite does not truncate, so writing fewer bytes than the existing file leaves its
    /// old tail in place.
    /// </summary>
    public static Stream OpenWrite(string fileName) { return File.OpenWrite(GetPath(fileName)); }
    public static void Delete(string fileName) { File.Delete(GetPath(fileName)); }
    public static System.DateTime GetLastWriteTime(string fileName) { return File.GetLastWriteTime(GetPath(fileName)); }
    public static void WriteAllBytes(string fileName, byte[] bytes) { File.WriteAllBytes(GetPath(fileName), bytes); }
    public static byte[] ReadAllBytes(string fileName) { return File.ReadAllBytes(GetPath(fileName)); }

    public static string[] GetFiles(string searchPattern)
    {
        return Directory.GetFiles(UnityEngine.Application.persistentDataPath, searchPattern);
    }

    /// <summary>
    /// Lazily loaded JSON map of the "prefs" file; InitPrefsObject fills it at most once.
    /// </summary>
    private static Dictionary<string, string> Prefs;

    private static string ByteToString(byte[] strByte)
    {
        // Decodes with the platform default encoding, whereas StringToByte encodes as UTF-8.
        return Encoding.Default.GetString(strByte);
    }

    private static byte[] StringToByte(string str)
    {
        return Encoding.UTF8.GetBytes(str);
    }

    private static void InitPrefsObject()
    {
        // Returns early once loaded, so later calls never reread the file.
        if (Prefs != null) return;

        byte[] data = FileHandler.ReadAllBytes("prefs");
        if (data == null) Prefs = new Dictionary<string, string>();
        else Prefs = JsonConvert.DeserializeObject<Dictionary<string, string>>(ByteToString(data));
    }

    public static void SavePrefsObject()
    {
        // Flushes pending PlayerPrefs changes to persistent storage.
        PlayerPrefs.Save();
    }

    public static string GetPrefsString(string key, string defaultValue = "")
    {
        // Returns defaultValue when the key has never been set.
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetPrefsString(string key, string value, bool withSave = false)
    {
        // Stored only in PlayerPrefs memory until SavePrefsObject or Unity writes it out.
        PlayerPrefs.SetString(key, value);
    }

    public static float GetPrefsFloat(string key, float defaultValue = 0)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetPrefsFloat(string key, float value, bool withSave)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static int GetPrefsInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetPrefsInt(string key, int value, bool withSave = false)
    {
        PlayerPrefs.SetInt(key, value);
    }
}
