namespace PubUnit
{
    /// <summary>
    /// 考勤状态（同 Model.Enum.IsAttendance）
    /// </summary>
    public enum AttendanceEnum
    {
        /// <summary>
        /// 微信请假：请假
        /// </summary>
        WxDaka = 2
    }
}
