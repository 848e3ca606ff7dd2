// Stand-in for SLF4J (org.slf4j) as the WelraRex SDK's HttpUtil (com/) uses it: an error line, its {} marks
// filled with the arguments in turn, written to the process's error output.
using System.Text.RegularExpressions;

namespace org.slf4j
{
    public class Logger
    {
        private readonly string name;

        public Logger(string name)
        {
            this.name = name;
        }

        public void error(string format, params object[] arguments)
        {
            int i = 0;
            string line = Regex.Replace(format, @"\{\}", m => i < arguments.Length ? System.Convert.ToString(arguments[i++]) : m.Value);
            System.Console.Error.WriteLine("ERROR " + name + " - " + line);
        }
    }

    public static class LoggerFactory
    {
        public static Logger getLogger(java.lang.Class type)
        {
            return new Logger(type.Type.FullName);
        }
    }
}
