using System;
using System.Configuration;

namespace CalbeZo
{
    public class IXNEDORCore
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static void LogResult(string msg = "", string type = "示例银行支付类")
        {
            CCLog.Append(IXNEDORCore.GetValue("gallenix_log_id"), type + "#" + msg);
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
