namespace Model.Enum
{
    /// <summary>
    /// 请假类型
    /// </summary>
    public enum IsType
    {
        /// <summary>
        /// 无
        /// </summary>
        无=0,
        /// <summary>
        /// 事假
        /// </summary>
        事假=1,
        /// <summary>
        /// 病假
        /// </summary>
        病假=2,
        /// <summary>
        /// 其他
        /// </summary>
        其他=3
    }
}
