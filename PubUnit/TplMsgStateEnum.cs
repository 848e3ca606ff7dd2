namespace PubUnit
{
    /// <summary>
    /// 模板消息发送状态
    /// </summary>
    public enum TplMsgStateEnum
    {
        /// <summary>
        /// 待发送
        /// </summary>
        Wait = 0
    }
}
