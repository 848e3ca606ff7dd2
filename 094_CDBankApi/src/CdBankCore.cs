using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;

namespace CDBankApi
{
    public class CdBankCore
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static void LogResult(string msg = "", string type = "银行类")
        {
            string path = HttpRuntime.AppDomainAppPath.ToString() + CdBankCore.GetValue("cd_log_id") + "\\";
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

        /// <summary>
        /// 除去签名（signAture）及空值参数
        /// </summary>
        public static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            return dicArrayPre.Where(p => p.Key != "signAture" && !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// 拼接成 key=value&amp;key=value 的待签名字符串
        /// </summary>
        public static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            return GalleVio.GalleVioCore.CreateLinkString(dicArray);
        }
    }
}
