using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace TLPayApi
{
    public class TLCore
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static void LogResult(string msg = "", string type = "通联支付类")
        {
            string path = HttpRuntime.AppDomainAppPath.ToString() + TLCore.GetValue("tl_log_id") + "\\";
            String suffix = DateTime.Now.ToString("yyyy-MM-dd");
            //文件夹不存在则创建文件夹
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            using (StreamWriter stream = new StreamWriter(new FileStream(path + "\\" + suffix + ".txt",
                    FileMode.Append, FileAccess.Write)))
            {
                stream.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }

        /// <summary>
        /// 获取配置参数
        /// </summary>
        public static string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key].ToString().Trim();
        }
    }
}
