using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// The binary formatter's binder for packets and save files: it builds only the game's own types, the
/// engine's value types (Vector2, Color, ...) and the plain data they hold (numbers, text, arrays, lists,
/// sets, dictionaries, pairs); any other type named in the bytes is refused.
/// </summary>
public class GameTypeBinder : SerializationBinder
{
    static readonly HashSet<Type> Collections = new HashSet<Type> {
        typeof(List<>), typeof(Dictionary<,>), typeof(HashSet<>), typeof(KeyValuePair<,>), typeof(Nullable<>),
        typeof(ValueTuple<,>),
    };
    static readonly HashSet<Type> Plain = new HashSet<Type> {
        typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid),
    };

    public override Type BindToType(string assemblyName, string typeName)
    {
        var type = Type.GetType(typeName + ", " + assemblyName);
        if (type == null || !Allowed(type))
        {
            throw new SerializationException("type not allowed: " + typeName);
        }
        return type;
    }

    static bool Allowed(Type type)
    {
        if (type.IsArray)
            return Allowed(type.GetElementType());
        if (type.IsGenericType)
            return (Collections.Contains(type.GetGenericTypeDefinition()) || IsDefaultComparer(type))
                && type.GetGenericArguments().All(Allowed);
        return type.Assembly == typeof(GameTypeBinder).Assembly || type.IsPrimitive || Plain.Contains(type)
            || (type.IsValueType && type.Assembly == typeof(Vector2).Assembly);
    }

    // A dictionary keeps its default key comparer, which the formatter writes by its own type name.
    static bool IsDefaultComparer(Type type) =>
        type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic"
        && type.Name.EndsWith("EqualityComparer`1");
}
