// Stand-in for the ZeroFormatter serializer's attributes (ExtType.cs marks its types with them; the
// files make no serializer calls).
using System;

namespace ZeroFormatter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ZeroFormattableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IndexAttribute : Attribute
    {
        public int Index { get; }
        public IndexAttribute(int index) { Index = index; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreFormatAttribute : Attribute { }
}
