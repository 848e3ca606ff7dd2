using System;
using System.Configuration;

public class IcbcCore
{
    /// <summary>
    /// 记录日志
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="type"></param>
    public static void LogResult(string msg = "", string type = "工行缴费类")
    {
        CCLog.Append(IcbcCore.GetValue("icbc_log_id"), type + "#" + msg);
    }

    /// <summary>
    /// 获取配置参数
    /// </summary>
    public static string GetValue(string key)
    {
        return ConfigurationManager.AppSettings[key].Trim();
    }
}
