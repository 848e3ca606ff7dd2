namespace PubUnit
{
    /// <summary>
    /// 请假状态（同 Model.Enum.LeaveStatus）
    /// </summary>
    public enum LeaveEnum
    {
        /// <summary>
        /// 微信提交：审批中
        /// </summary>
        WX = 1
    }
}
