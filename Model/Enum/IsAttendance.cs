namespace Model.Enum
{
    /// <summary>
    /// 出勤状态枚举
    /// </summary>
    public enum IsAttendance
    {
        /// <summary>
        /// 出勤
        /// </summary>
        出勤=1,
        /// <summary>
        /// 请假
        /// </summary>
        请假=2,
        /// <summary>
        /// 缺勤
        /// </summary>
        缺勤=3
    }
}
