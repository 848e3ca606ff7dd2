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
            CCLog.Append(ConfigHelper.GetValue("tl_log_id"), type + "#" + msg);
        }
    }
}
