// Stand-in for the Java class library types (as IKVM exposes them to .NET) that the WelraRex SDK's HttpUtil
// (com/) uses: java.lang, java.io, java.util and javax.net.ssl, each on its .NET counterpart.
namespace java.lang
{
    public class Object
    {
    }

    /// <summary>A Java class object: the .NET type it stands for.</summary>
    public class Class
    {
        public readonly System.Type Type;

        public Class(System.Type type)
        {
            Type = type;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message, System.Exception cause = null) : base(message, cause)
        {
        }

        public static void instancehelper_printStackTrace(System.Exception e)
        {
            System.Console.Error.WriteLine(e);
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message, System.Exception cause = null) : base(message, cause)
        {
        }
    }

    public class StringBuilder
    {
        private readonly System.Text.StringBuilder text = new System.Text.StringBuilder();

        public StringBuilder append(object value)
        {
            text.Append(value);
            return this;
        }

        public string toString()
        {
            return text.ToString();
        }
    }

    public static class Integer
    {
        public static int parseInt(string s)
        {
            return int.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>java.lang.String's static and instance helpers, applied to .NET strings.</summary>
    public static class String
    {
        public static string valueOf(object value)
        {
            return value == null ? "null" : value.ToString();
        }

        public static byte[] instancehelper_getBytes(string s, string charsetName)
        {
            return System.Text.Encoding.GetEncoding(charsetName).GetBytes(s);
        }
    }
}

namespace java.io
{
    public class IOException : java.lang.Exception
    {
        public IOException(string message, System.Exception cause = null) : base(message, cause)
        {
        }
    }
}

namespace java.util
{
    public class HashMap
    {
        private readonly System.Collections.Generic.Dictionary<object, object> map = new System.Collections.Generic.Dictionary<object, object>();

        public object put(object key, object value)
        {
            map.TryGetValue(key, out object old);
            map[key] = value;
            return old;
        }

        public object get(object key)
        {
            map.TryGetValue(key, out object value);
            return value;
        }
    }
}

namespace javax.net.ssl
{
    /// <summary>TLS itself is .NET's (HttpWebRequest); the context only stands for "the default one".</summary>
    public class SSLContext
    {
    }

    /// <summary>Host names are checked by .NET's own TLS.</summary>
    public class HostnameVerifier
    {
    }
}
