namespace Model.Enum
{
    /// <summary>
    /// 请假状态
    /// </summary>
    public enum LeaveStatus
    {
        /// <summary>
        /// 无
        /// </summary>
        无=0,
        /// <summary>
        /// 审批中
        /// </summary>
        审批中=1,
        /// <summary>
        /// 通过
        /// </summary>
        通过=2,
        /// <summary>
        /// 未通过
        /// </summary>
        未通过=3
    }
}
