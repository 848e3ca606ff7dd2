namespace PubUnit
{
    /// <summary>
    /// 模板消息类型
    /// </summary>
    public enum TplMsgEnum
    {
        /// <summary>
        /// 缴费成功通知
        /// </summary>
        TplFees = 1
    }
}
