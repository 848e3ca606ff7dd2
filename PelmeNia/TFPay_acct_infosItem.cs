namespace PelmeNia
{
    ///<summary>
    /// 交易分账请求参数实体类
    ///</summary>
    public class TFPay_acct_infosItem
    {
        /// <summary>
        /// 收账方资金账户编号
        /// </summary>
        public string gallevio_id { get; set; }
        /// <summary>
        /// 分账金额
        /// </summary>
        public string div_amt { get; set; }
        public string fz_name { get; set; }
        public string fz_code { get; set; }

    }
}
