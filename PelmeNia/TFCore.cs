/*
 * Writes payment log text files and reads settings from the application's appSettings. All log
 * files go into a folder made from the web app's root path plus the value of the "tf_log_id"
 * setting. LogResult and LogResultOS append timestamped lines of the form "time#type#msg" to
 * per-day files, and share one lock. LogResult1 instead writes a whole new file for each call.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Configuration;

namespace PelmeNia
{
    public class TFCore
    {
        /// <summary>
        /// One lock shared by LogResult and LogResultOS, so writes from this process to either
        /// daily file happen one at a time.
        /// </summary>
        private static readonly object Sync = new object();
        public TFCore()
        { }

        /// <summary>
        /// 记录请求返回日志信息（控制台）
        /// </summary>
        public static void LogResult1(string sWord)
        {
            // The file name is stamped to the second and opened with append set to false, so two
            // calls within the same second leave only the second text.
            StreamWriter sw = new StreamWriter(System.Web.HttpRuntime.AppDomainAppPath + TFCore.GetValue("tf_log_id") + "\\" + "\\tf_pay_log_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", false, System.Text.Encoding.Default);
            sw.Write(sWord);
            sw.Close();
        }
        public static void LogResult(string msg = "", string type = "天府支付类")
        {
            string path = System.Web.HttpRuntime.AppDomainAppPath + TFCore.GetValue("tf_log_id") + "\\";
            string date = System.DateTime.Now.ToString("yyyy-MM-dd");
            // Creating the folder first lets the FileStream below open a file in a folder that did
            // not exist yet.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // FileMode.Append creates the day's file on the first write and adds to its end after
            // that.
            lock (Sync)
            using (StreamWriter w = new StreamWriter(new FileStream(path + "\\" + date + ".txt", FileMode.Append, FileAccess.Write)))
            {
                w.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }

        public static void LogResultOS(string msg = "",string type = "天府支付类")
        {
            string path = System.Web.HttpRuntime.AppDomainAppPath + TFCore.GetValue("tf_log_id") + "\\";
            // The "os_" prefix keeps these lines in a separate daily file, in the same folder as
            // LogResult's file.
            string date = "os_" + System.DateTime.Now.ToString("yyyy-MM-dd");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            lock (Sync)
            using (StreamWriter w = new StreamWriter(new FileStream(path + "\\" + date + ".txt", FileMode.Append, FileAccess.Write)))
            {
                w.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }

        /// <summary>
        /// 获取web.config授权配置信息
        /// </summary>
        public static string GetValue(string key)
        {
            // A missing key gives "" instead of null, so callers can concatenate or compare the
            // result without a null check.
            return (System.Configuration.ConfigurationManager.AppSettings[key] ?? "").Trim();
        }
    }
}
