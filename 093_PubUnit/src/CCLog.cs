using System;
using System.IO;
using System.Web;

namespace PubUnit
{
    public class CCLog
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        public static void Error(string msg)
        {
            string path = HttpRuntime.AppDomainAppPath + "Log\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            using (StreamWriter stream = new StreamWriter(new FileStream(path + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", FileMode.Append, FileAccess.Write)))
            {
                stream.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + msg);
            }
        }

        public static void Error(Exception ex)
        {
            Error(ex.ToString());
        }
    }
}
