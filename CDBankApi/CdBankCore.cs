/*
 * Writes log lines for the bank interface into the folder named by the cd_log_id setting, and
 * prepares the text to be signed. Preparing it means dropping the signAture entry and empty
 * values, then joining what is left through GalleVio's link-string builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
            CCLog.Append(ConfigHelper.GetValue("cd_log_id"), type + "#" + msg);
        }

        /// <summary>
        /// 除去签名（signAture）及空值参数
        /// </summary>
        public static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            // Keys are compared case-sensitively, so only the exact spelling signAture is removed;
            // a null value is dropped the same way as an empty one.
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
