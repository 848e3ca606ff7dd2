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
            CCLog.Append(ConfigHelper.GetValue("zfb_log_id"), sWord);
        }
    }
}
