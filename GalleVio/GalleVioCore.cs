/*
 * Supplies the helpers the payment code shares: appSettings lookup, text logging into a configured
 * folder under the application root, and request signing. BuildRequestPara runs the signing steps
 * in order. FilterPara drops sign and empty entries, CreateLinkString joins the rest into one
 * sorted key=value&... string, BuildRequestMysign signs that string with the configured private
 * key, and the result is added back as sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Text;
using System.Configuration;
using Utility;

namespace GalleVio
{
    public class GalleVioCore
    {
        /// <summary>
        /// Shared by LogResult and LogResultOS, so threads in this AppDomain append their lines one
        /// at a time.
        /// </summary>
        private static readonly object Sync = new object();

        public static void LogResult1(String sWord)
        {
            // Each call writes its own file, named to the second; because append is false, a
            // second call within the same second overwrites it.
            StreamWriter sw = new StreamWriter(HttpRuntime.AppDomainAppPath + GetValue("gallevio_log_id") + "\\" + "\\gallevio_pay_log_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", false, Encoding.Default);
            sw.Write(sWord);
            sw.Close();
        }

        public static void LogResult(string msg = "", string type = "汇付天下支付类")
        {
            string logPath = HttpRuntime.AppDomainAppPath + GetValue("gallevio_log_id") + "\\";
            string date = DateTime.Now.ToString("yyyy-MM-dd");

            //如果日志目录不存在则创建
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            lock (Sync)
            using (StreamWriter sw = new StreamWriter(new FileStream(logPath + "\\" + date + ".txt", FileMode.Append, FileAccess.Write)))
            {
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }

        public static void LogResultOS(string msg = "", string type = "汇付天下支付类")
        {
            string logPath = HttpRuntime.AppDomainAppPath + GetValue("gallevio_log_id") + "\\";
            // The os_ prefix sends these entries to a separate daily file in the same folder that
            // LogResult uses.
            string date = "os_" + DateTime.Now.ToString("yyyy-MM-dd");
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            lock (Sync)
            using (StreamWriter sw = new StreamWriter(new FileStream(logPath + "\\" + date + ".txt", FileMode.Append, FileAccess.Write)))
            {
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#" + type + "#" + msg);
            }
        }

        public static string GetValue(string key)
        {
            // For a missing key the indexer returns null, so Trim throws NullReferenceException;
            // there is no default value.
            return ConfigurationManager.AppSettings[key].Trim();
        }

        public static Dictionary<string, string> BuildRequestPara(SortedDictionary<string, string> sParaTemp)
        {
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            string sSign = "";

            // Filtering first drops any incoming sign entry, so it is not signed and the Add below
            // cannot hit a duplicate key.
            dicArray = FilterPara(sParaTemp);
            sSign = BuildRequestMysign(dicArray);
            dicArray.Add("sign", sSign);
            return dicArray;
        }

        public static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            foreach (var item in dicArrayPre)
            {
                // The key test ignores case, so Sign is dropped too; empty and null values are
                // neither signed nor returned.
                if (item.Key.ToLower() != "sign" && item.Value != "" && item.Value != null)
                {
                    dicArray.Add(item.Key, item.Value);
                }
            }
            return dicArray;
        }

        private static string BuildRequestMysign(Dictionary<string, string> sPara)
        {
            string prestr = CreateLinkString(sPara);
            return RsaUtils.sign(GetValue("gallevio_private_key"), prestr, "SHA256");
        }

        public static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            List<String> listArray = dicArray.Select(r => string.Format("{0}={1}", r.Key, r.Value)).ToList();
            // Sorts the whole key=value strings ordinally, not the keys alone. For keys a and a-b,
            // '-' sorts before '=', giving a-b=2&a=1. Values are joined without escaping.
            listArray.Sort(string.CompareOrdinal);
            return string.Join("&", listArray);
        }
    }

}
