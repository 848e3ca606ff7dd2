namespace WelraRexApi
{
    /// <summary>
    /// 订单查询
    /// </summary>
    public class OrderQueryModel
    {
        public BodyOrderQuery body { get; set; }
        public OrderQueryModel()
        {
            // The constructor creates body, so callers can set body fields at once without a null
            // check; the same pattern holds for RetOrderQuery.
            body = new BodyOrderQuery();
        }
    }

    /// <summary>
    /// Every field is a string, so any code, version or number reaches the platform exactly as the
    /// caller wrote it, with no formatting applied here.
    /// </summary>
    public class BodyOrderQuery
    {
        /// <summary>
        /// 字符集
        /// </summary>
        public string charset { get; set; }
          /// <summary>
        /// 商户订单
        /// </summary>
        public string orderNumber { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string merId { get; set; }
        /// <summary>
        /// 版本号1.0
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 交易类型A101
        /// </summary>
        public string tranType { get; set; }
        /// <summary>
        /// 四川农信支付流水
        /// </summary>
        public string pagyPayTxnSsn { get; set; }
    }


    /// <summary>
    /// Shape of a decoded order query reply; the fields carry no defaults, so any field absent from
    /// the reply stays null.
    /// </summary>
    public class RetOrderQuery
    {
        public BodyRet body { get; set; }
        public RetOrderQuery()
        {
            body = new BodyRet();
        }
    }
    public class BodyRet
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderNumber { get; set; }

        /// <summary>
        /// 订单币种
        /// </summary>
        public string orderCurrency { get; set; }

        /// <summary>
        /// 订单创建时间yyyyMMddHHmmss
        /// </summary>
        public string orderCreateTime { get; set; }

        /// <summary>
        /// 订单支付渠道
        /// </summary>
        public string payFundChannel { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderStat { get; set; }

        /// <summary>
        /// Amounts, times and status codes here stay strings, so callers must parse them and handle
        /// null or malformed values themselves.
        /// </summary>
        public string orderSeqId { get; set; }

        /// <summary>
        /// 订单发送时间yyyyMMddHHmmss
        /// </summary>
        public string orderSendTime { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public string orderAmt { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public string payAmt { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string tranType { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string payType { get; set; }

        public string respMsg { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string merId { get; set; }

        /// <summary>
        /// Check respCode before trusting orderStat or the amounts, since this type does not tie
        /// the two together.
        /// </summary>
        public string respCode { get; set; }

        /// <summary>
        /// 交易发送时间yyyyMMddHHmmss
        /// </summary>
        public string orderTranTime { get; set; }

        /// <summary>
        /// 四川农信支付流水
        /// </summary>
        public string pagyPayTxnSsn { get; set; }
    }
}
