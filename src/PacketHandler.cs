/*
 * Dispatches packets to static handler methods found by reflection. Init must run before Publish,
 * and it rebuilds the table from scratch.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class TestRunPacket : TFMPacket { }
[AttributeUsage(AttributeTargets.Method)]
public class SubscribePacketAttribute : System.Attribute
{
}

public class PacketHandler
{
    public delegate void Handler(object obj);

    static Dictionary<Type, List<Handler>> Subscribes;

    /// <summary>
    /// Lookup uses the exact runtime type, so a handler that takes a base type receives nothing; a
    /// handler that throws is logged and the rest still run.
    /// </summary>
    public static void Publish(TFMPacket data)
    {
        var type = data.GetType();
        if (!Subscribes.ContainsKey(type))
            return;
        foreach (var handler in Subscribes[type])
        {
            try
            {
                handler(data);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    static void AddSubscriber(Type type, Handler handler)
    {
        if (!Subscribes.ContainsKey(type))
            Subscribes[type] = new List<Handler>();
        Subscribes[type].Add(handler);
    }

    public static void Init()
    {
        Subscribes = new Dictionary<Type, List<Handler>>();

        var types = Assembly.GetExecutingAssembly().GetExportedTypes();

        foreach (var type in types)
        {
            // GetMethods without flags lists only public methods; each public static one with the
            // attribute and exactly one parameter is registered under that parameter's type.
            var methods = type.GetMethods();
            foreach (var method in methods)
            {
                if (!method.IsStatic)
                    continue;
                var attr = method.GetCustomAttribute<SubscribePacketAttribute>();
                if (attr == null)
                    continue;
                var param = method.GetParameters();
                if (param.Length != 1)
                    continue;

                AddSubscriber(param[0].ParameterType, data =>
                {
                    method.Invoke(null, new object[] { data });
                });
            }
        }
    }
}
