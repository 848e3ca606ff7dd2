/*
 * Writes text log lines into a folder named by the order_log_id setting under the web application
 * root, and reads trimmed app settings. LogResult and LogResultOS each append one time#type#msg
 * line per call to a per-day file, with an os_ prefix on the latter's file. Both share one lock,
 * so their writes are serialized within the process.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;

namespace OrderApi
{
  public  class OrderCore
    {
        /// <summary>
        /// Static, so every thread in the app domain takes turns through both daily loggers.
        /// </summary>
        private static readonly object Sync = new object();
      /// <summary>
      /// 记录日志
      /// </summary>
      /// <param name="sWord">日志内容</param>
      public static void LogResult1(string sWord)
        {
            // Opens a new file named with the current second, in overwrite mode and the system
            // default encoding. A second call within the same second writes to the same file and
            // replaces its content.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(System.Web.HttpRuntime.AppDomainAppPath + GetValue("order_log_id") + "\\" + "\\order_pay_log_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", false, System.Text.Encoding.Default);
            sw.Write(sWord);
            sw.Close();
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        public static void LogResult(string msg = "", string type = "订单类")
        {
          
            var dirpath =System.Web.HttpRuntime.AppDomainAppPath + GetValue("order_log_id") + "\\";
            var datepath = DateTime.Now.ToString("yyyy-MM-dd");
           
            // Creates the log folder on first use; CreateDirectory does nothing when the folder
            // already exists.
            if (!System.IO.Directory.Exists(dirpath))
            {
                System.IO.Directory.CreateDirectory(dirpath);
            }
            // The lock covers opening, appending and closing the file, so lines from concurrent
            // requests are written one at a time.
            lock (Sync)
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(new System.IO.FileStream(dirpath + '\\' + datepath + ".txt",
                System.IO.FileMode.Append,
                System.IO.FileAccess.Write
                
            )))
            {
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '#' + type + '#' + msg);
            }
        }
        public static void LogResultOS(string msg = "", string type = "订单类")
        {

            var dirpath =System.Web.HttpRuntime.AppDomainAppPath + GetValue("order_log_id") + "\\";
            // Identical to LogResult apart from this os_ prefix before the yyyy-MM-dd date in the
            // file name.
            var datepath ="os_"+ DateTime.Now.ToString("yyyy-MM-dd");

            if (!System.IO.Directory.Exists(dirpath))
            {
                System.IO.Directory.CreateDirectory(dirpath);
            }
            lock (Sync)
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(new System.IO.FileStream(dirpath + '\\' + datepath + ".txt",
                System.IO.FileMode.Append,
                System.IO.FileAccess.Write

            )))
            {
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '#' + type + '#' + msg);
            }
        }
        /// <summary>
        /// 获取配置文件参数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetValue(string key)
        {
            // A key missing from appSettings makes the indexer return null, so Trim throws
            // NullReferenceException.
            return ConfigurationManager.AppSettings[key].Trim();
        }
    }
}
