/*
 * Writes text logs under the web application's root, in a folder named by the xzrcu_log_id app
 * setting, and reads trimmed appSettings values. The other classes here log through LogResult and
 * read settings through GetValue. LogResult and LogResultOS each append one line per call to a
 * per-day file and share one lock, while LogResult1 writes a new whole file per call.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;

namespace GarleLor
{
    public class PELTABEXCore
    {
        /// <summary>
        /// Shared by LogResult and LogResultOS, so threads of this AppDomain never append to the
        /// same log file at the same moment.
        /// </summary>
        private static readonly object Sync = new object();
        public static void LogResult1(string sWord)
        {
            // The log folder is not created here, so a missing folder makes the StreamWriter
            // constructor throw.
            string strFileDir = HttpRuntime.AppDomainAppPath + PELTABEXCore.GetValue("xzrcu_log_id") + "\\";
            // The file name changes each second and append is false, so two calls in the same
            // second leave only the later text.
            StreamWriter sw = new StreamWriter(strFileDir + "\\xzrcu_pay_log_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", false, System.Text.Encoding.Default);
            sw.Write(sWord);
            sw.Close();
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static void LogResult(string msg = "", string type = "示例银行支付类")
        {
            // The folder path is rebuilt on each call, so a changed xzrcu_log_id setting takes
            // effect on the next write.
            string path = HttpRuntime.AppDomainAppPath + PELTABEXCore.GetValue("xzrcu_log_id") + "\\";
            // Only the date is used in the file name, so every line written on one calendar day
            // goes to one file.
            String suffix = DateTime.Now.ToString("yyyy-MM-dd");
            //文件夹不存在则创建文件夹
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The lock covers opening, writing and disposing the stream, so each line is flushed
            // and the file closed before another caller can open it.
            lock (Sync)
            using (StreamWriter stream = new StreamWriter(new FileStream(path + "\\" + suffix + ".txt",
                    FileMode.Append, FileAccess.Write)))
            {
                // Each line is time#type#msg; msg is written as given, so it can itself contain #
                // or line breaks.
                stream.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static void LogResultOS(string msg = "", string type = "示例银行支付类")
        {
            string path = HttpRuntime.AppDomainAppPath + PELTABEXCore.GetValue("xzrcu_log_id") + "\\";
            // The os_ prefix keeps these lines in a daily file apart from LogResult's, in the same
            // folder and under the same lock.
            String suffix = "os_" + DateTime.Now.ToString("yyyy-MM-dd");
            //文件夹不存在则创建文件夹
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            lock (Sync)
            using (StreamWriter stream = new StreamWriter(new FileStream(path + "\\" + suffix + ".txt",
                    FileMode.Append, FileAccess.Write)))
            {
                stream.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }
        /// <summary>
        /// 获取配置参数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetValue(string key)
        {
            // Each key asked for must exist in appSettings: a missing key yields null and Trim
            // then throws NullReferenceException.
            return ConfigurationManager.AppSettings[key].Trim();
        }
    }
}
