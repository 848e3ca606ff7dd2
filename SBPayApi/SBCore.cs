/*
 * Writes text logs into a folder under the web application root whose name comes from the
 * sb_log_id setting, and reads trimmed appSettings values for the rest of the module. LogResult
 * and LogResultOS append lines of the form time#type#msg to one file per day and share one lock,
 * while LogResult1 writes each message to a file of its own.
 */
using System;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Security.Cryptography;
using System.IO;
using System.Web;
using Utility;
using Newtonsoft.Json;

namespace SBPayApi
{
    public class SBCore
    {
        /// <summary>
        /// Shared by LogResult and LogResultOS, so their appends never interleave within this
        /// application domain; writers in other processes are not held back by it.
        /// </summary>
        private static readonly object Sync = new object();
        public static void LogResult1(string sWord)
        {
            // The file name carries the time to the second and append is false, so two calls in
            // the same second leave only the later message. The folder must already exist, since
            // this method does not create it.
            StreamWriter StreamWriter = new StreamWriter(HttpRuntime.AppDomainAppPath + GetValue("sb_log_id") + "\\" + "\\sb_pay_log_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", false, System.Text.Encoding.Default);
            StreamWriter.Write(sWord);
            StreamWriter.Close();
        }

        /// <summary>
        /// Appends to one file per day, so all calls on the same date share a file; concurrent
        /// requests write it one at a time.
        /// </summary>
        public static void LogResult(string msg = "", string type = "扫呗支付类")
        {
            // Both this folder and the file path below depend on sb_log_id, so logging throws when
            // that setting is absent.
            string str = HttpRuntime.AppDomainAppPath + GetValue("sb_log_id") + "\\";
            string time = System.DateTime.Now.ToString("yyyy-MM-dd");

            if (!Directory.Exists(str))
            {
                Directory.CreateDirectory(str);
            }

            //文件的路径
            string path = str + "\\" + time + ".txt";

            lock (Sync)
            using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write)))
            {
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }
        public static void LogResultOS(string msg = "", string type = "扫呗支付类")
        {
            string str = HttpRuntime.AppDomainAppPath + GetValue("sb_log_id") + "\\";
            // The os_ prefix keeps these entries in a file separate from LogResult's file for the
            // same day.
            string time = "os_" + System.DateTime.Now.ToString("yyyy-MM-dd");

            if (!Directory.Exists(str))
            {
                Directory.CreateDirectory(str);
            }

            //文件的路径
            string path = str + "\\" + time + ".txt";

            lock (Sync)
            using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write)))
            {
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }
        /// <summary>
        /// Throws if the key is absent from appSettings, because the null result is dereferenced
        /// by Trim.
        /// </summary>
        static public string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key].Trim();
        }
    }
}
