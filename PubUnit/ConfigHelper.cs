/*
 * Trimmed appSettings lookup; unlike the bank classes' own GetValue, a missing key causes no
 * exception.
 */
using System.Configuration;

namespace PubUnit
{
    public class ConfigHelper
    {
        /// <summary>
        /// 获取配置参数，未配置时为空字符串
        /// </summary>
        public static string GetValue(string key)
        {
            return (ConfigurationManager.AppSettings[key] ?? "").Trim();
        }
    }
}
