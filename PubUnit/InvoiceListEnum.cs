namespace PubUnit
{
    /// <summary>
    /// 发票列表类型
    /// </summary>
    public enum InvoiceListEnum
    {
        /// <summary>
        /// 查看全部
        /// </summary>
        LookAll = 0,
        /// <summary>
        /// 扫码未打印
        /// </summary>
        ScanNotPrint = 1
    }
}
