/*
 * Appends time-stamped lines to one file per day, under a folder in the web application's root.
 * Error writes to the Log folder, while other classes name their own folder. One static lock
 * serialises folder creation and writing across the threads of this process.
 */
using System;
using System.IO;
using System.Web;

namespace PubUnit
{
    public class CCLog
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// 记录日志
        /// </summary>
        public static void Error(string msg)
        {
            Append("Log", msg);
        }

        public static void Error(Exception ex)
        {
            Error(ex.ToString());
        }

        /// <summary>
        /// 在站点下的日志文件夹中按日期追加一行；页面与定时器会同时写日志，逐条写入
        /// </summary>
        internal static void Append(string folder, string text)
        {
            string path = HttpRuntime.AppDomainAppPath + folder + "\\";
            lock (Sync)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // FileMode.Append creates the day's file when it is missing. The name comes from
                // DateTime.Now, so the first line written after midnight starts a new file.
                using (StreamWriter stream = new StreamWriter(new FileStream(path + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", FileMode.Append, FileAccess.Write)))
                {
                    stream.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + text);
                }
            }
        }
    }
}
