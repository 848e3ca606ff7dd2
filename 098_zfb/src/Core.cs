using System;
using System.IO;
using System.Web;

namespace zfb
{
    /// <summary>
    /// 支付宝接口公用函数
    /// </summary>
    public class Core
    {
        /// <summary>
        /// 写日志
        /// </summary>
        public static void LogResult(string sWord)
        {
            string path = HttpRuntime.AppDomainAppPath.ToString() + ConfigHelper.GetValue("zfb_log_id") + "\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            using (StreamWriter stream = new StreamWriter(new FileStream(path + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", FileMode.Append, FileAccess.Write)))
            {
                stream.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + sWord);
            }
        }
    }
}
