using System;
using System.Configuration;

namespace CcbBank
{
    public class CcbCore
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static void LogResult(string msg = "", string type = "建行支付类")
        {
            CCLog.Append(CcbCore.GetValue("ccb_log_id"), type + "#" + msg);
        }

        /// <summary>
        /// 获取配置参数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key].Trim();
        }
    }
}
