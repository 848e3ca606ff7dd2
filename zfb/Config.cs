namespace zfb
{
    /// <summary>
    /// 支付宝即时到账接口配置：合作身份者ID、密钥、网关和通知地址取自web.config
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 合作身份者ID，以2088开头的16位纯数字
        /// </summary>
        public static string partner = ConfigHelper.GetValue("zfb_partner");

        /// <summary>
        /// 收款支付宝账号，一般即合作身份者ID
        /// </summary>
        public static string seller_id = partner;

        /// <summary>
        /// MD5签名密钥
        /// </summary>
        public static string key = ConfigHelper.GetValue("zfb_key");

        /// <summary>
        /// 支付宝网关地址
        /// </summary>
        public static string gateway = ConfigHelper.GetValue("zfb_gateway");

        /// <summary>
        /// 服务器异步通知页面路径
        /// </summary>
        public static string notify_url = ConfigHelper.GetValue("zfb_notify_url");

        /// <summary>
        /// 页面跳转同步通知页面路径
        /// </summary>
        public static string return_url = ConfigHelper.GetValue("zfb_return_url");

        public static string input_charset = "utf-8";

        public static string sign_type = "MD5";

        /// <summary>
        /// 接口名称：即时到账
        /// </summary>
        public static string service = "create_direct_pay_by_user";

        /// <summary>
        /// 支付类型：商品购买
        /// </summary>
        public static string payment_type = "1";
    }
}
