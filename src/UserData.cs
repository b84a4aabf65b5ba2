/*
 * String key-value store in which Add overwrites an existing key and Get returns null for a
 * missing one.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class UserData
{
    public Dictionary<string, string> Data = new();

    public void Add(string key, string value)
    {
        if (Data.ContainsKey(key))
            Data[key] = value;
        else
            Data.Add(key, value);
    }

    public string Get(string key)
    {
        if (!Data.ContainsKey(key))
            return null;
        return Data[key];
    }
}
