/*
 * Appends timestamped lines to one text file per day, in a folder under the application root that
 * is named by the "ding_log_id" setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;


    public class DingCore
    {
        /// <summary>
        /// Shared by all callers so that concurrent writes never collide on opening the same daily
        /// file.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// 记录日志
        /// </summary>
        public static void WriteLog(string sWord, string type = "钉钉支付类")
        {

            string path = HttpRuntime.AppDomainAppPath + ConfigHelper.GetValue("ding_log_id") + "\\";

            string strFileName = DateTime.Now.ToString("yyyy-MM-dd");

            if (!Directory.Exists(path))
            {
                // Creates the folder on first use, so logging works before the folder exists.
                Directory.CreateDirectory(path);
            }
            lock (Sync)
            using (StreamWriter sw = new StreamWriter(new FileStream(path + @"\" + strFileName + ".txt", FileMode.Append, FileAccess.Write)))
            {
                // Each entry reads time#type#message on its own line.
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + sWord);
            }
        }

    }
