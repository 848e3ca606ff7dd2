// Stand-in for the IKVM runtime pieces that the WelraRex SDK's IKVM-compiled files (com/) use: the Java
// exception mapping, class literals and the attributes the compiler put on its members.
using System;

namespace IKVM.Runtime
{
    public static class ByteCodeHelper
    {
        public enum MapFlags
        {
            None
        }

        /// <summary>The exception as the Java type T, or null when it is not one (the caller then rethrows it).</summary>
        public static T MapException<T>(Exception x, MapFlags mode) where T : Exception
        {
            return x as T;
        }
    }
}

namespace IKVM.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class LineNumberTableAttribute : Attribute
    {
        public LineNumberTableAttribute(byte[] table)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class HideFromJavaAttribute : Attribute
    {
    }
}

namespace ikvm.@internal
{
    public static class ClassLiteral<T>
    {
        public static readonly java.lang.Class Value = new java.lang.Class(typeof(T));
    }
}
