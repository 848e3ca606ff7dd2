namespace PubUnit
{
    /// <summary>
    /// 发票查询类型
    /// </summary>
    public enum InvoiceSearchType
    {
        /// <summary>
        /// 电子发票
        /// </summary>
        Default = 0
    }
}
