/*
 * Runs static handler methods by the type of the value passed to Publish. On the first Publish,
 * Init scans the public types of the running assembly for public static methods marked with
 * SubscribeEventAttribute that take exactly one parameter, and files each under that parameter's
 * type. Publish then looks up the exact runtime-independent type argument T. It calls the
 * SingleOnly handlers first, and only when the network state reports not in game. It then calls
 * the regular handlers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

[AttributeUsage(AttributeTargets.Method)]
public class SubscribeEventAttribute : Attribute
{
    /// <summary>
    /// When true, the method is registered in the list that Publish skips while in game.
    /// </summary>
    public bool SingleOnly;
}

public static class EventHandler
{
    private static bool IsInit = false;

    private delegate void Handler(object obj);
    /// <summary>
    /// Handlers keyed by exact parameter type; each list runs in registration order.
    /// </summary>
    private static Dictionary<Type, List<Handler>> Subscribes;
    private static Dictionary<Type, List<Handler>> SingleSubscribes;

    public static void Publish<T>(T data)
    {
        // Lazily builds the subscriber tables, so no explicit setup call is needed before
        // publishing.
        Init();

        if (!NetworkHandler.Instance.State.IsInGame())
        {
            if (SingleSubscribes.ContainsKey(typeof(T)))
            {
                foreach (var handler in SingleSubscribes[typeof(T)])
                {
                    handler(data);
                }
            }
        }

        // Lookup uses typeof(T), not data's runtime type, so publishing a derived object as its
        // base type reaches only base-type handlers.
        if (Subscribes.ContainsKey(typeof(T)))
        {
            foreach (var handler in Subscribes[typeof(T)])
            {
                handler(data);
            }
        }
    }

    private static void AddSubscriber(bool isSingle, Type type, Handler handler)
    {
        if (isSingle)
        {
            if (!SingleSubscribes.ContainsKey(type))
            {
                SingleSubscribes[type] = new List<Handler>();
            }
            SingleSubscribes[type].Add(handler);
        }
        else
        {
            if (!Subscribes.ContainsKey(type))
            {
                Subscribes[type] = new List<Handler>();
            }
            Subscribes[type].Add(handler);
        }
    }

    private static void Init()
    {
        if (IsInit) return;
        // Set before the scan, so a repeated call made during the scan returns early instead of
        // rebuilding.
        IsInit = true;

        Subscribes = new Dictionary<Type, List<Handler>>();
        SingleSubscribes = new Dictionary<Type, List<Handler>>();

        Type[] types = Assembly.GetExecutingAssembly().GetExportedTypes();
        foreach (var type in types)
        {
            // GetMethods returns only public methods; the static check below drops instance
            // methods.
            MethodInfo[] methods = type.GetMethods();
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                SubscribeEventAttribute attribute = method.GetCustomAttribute<SubscribeEventAttribute>();
                if (!method.IsStatic || attribute == null) continue;

                ParameterInfo[] param = method.GetParameters();
                if (param.Length == 1)
                {
                    // Each iteration declares its own method variable, so each lambda invokes the
                    // method it was built for; Invoke wraps exceptions thrown by the handler in
                    // TargetInvocationException.
                    AddSubscriber(attribute.SingleOnly, param[0].ParameterType,
                            (obj) =>
                            {
                                // 메서드 호출
                                method.Invoke(null, new object[] { obj });
                            }
                        );
                }
            }
        }
    }
}
