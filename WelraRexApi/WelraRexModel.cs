/*
 * Request and response shapes for a payment order, with every value held as a string.
 * WelraRexModel pairs a Body with a Header, and Body nests an OrderDetailList, which holds one
 * PayItemInfo and a list of MerLstItem entries, each with its own list of GoodsInfoItem. The
 * constructors create each nested object and list up front, so a caller can set a deep field
 * without first creating its parents or checking for null. ReturnData stands apart as a flat shape
 * with no nested objects.
 */
using System.Collections.Generic;

namespace WelraRexApi
{
    /// <summary>
    /// 接口数据
    /// </summary>
    public class WelraRexModel
    {
        /// <summary>
        /// 主数据体
        /// </summary>
        public Body body { get; set; }
        /// <summary>
        /// 消息头
        /// </summary>
        public Header header { get; set; }

        /// <summary>
        /// Creating both parts here, together with Body's own constructor, means a fresh model
        /// already has body.orderDetailList.merLst and body.orderDetailList.payItemInfo in place.
        /// Only the Header fields and the scalar fields start out null.
        /// </summary>
        public WelraRexModel()
        {
            body = new Body();
            header = new Header();
        }
    }

    /// <summary>
    /// OrderDetailList creates one of these for every detail list, so its three fields start out
    /// null rather than the object itself. A caller who never fills it still sends an empty
    /// PayItemInfo, not a missing one.
    /// </summary>
    public class PayItemInfo
    {
        /// <summary>
        /// 业务标识号 M
        /// </summary>
        public string payBizNo { get; set; }
        /// <summary>
        /// 认证标志121：返回微信标志 必选字段
        /// </summary>
        public string payPrsnNo { get; set; }
        /// <summary>
        /// 原请求流水号 必选字段
        /// </summary>
        public string oriReqSn { get; set; }
    }
    /// <summary>
    /// No member here does any arithmetic. Nothing keeps goodsTotalAmt in step with goodsPrice and
    /// goodsNum, so the caller has to fill in a consistent set.
    /// </summary>
    public class GoodsInfoItem
    {
        public string goodsSubject { get; set; }
        public string goodsPrice { get; set; }
        public string goodsUnit { get; set; }
        public string goodsNum { get; set; }
        public string goodsTotalAmt { get; set; }
        public string goodsSpec { get; set; }
    }

    /// <summary>
    /// Each entry in merLst carries its own merId, orderNumber and amounts, separate from the ones
    /// on Body. The sub-amounts are not checked against the outer totals anywhere in these types.
    /// </summary>
    public class MerLstItem
    {
        public string subOrderAmt { get; set; }
        public string orderNumber { get; set; }
        public string merId { get; set; }
        public string subPayAmt { get; set; }
        public string autoSettleFlag { get; set; }

        /// <summary>
        /// 支付时分账，不支持后续分账，修改暂时弃用
        /// </summary>
        public List<GoodsInfoItem> goodsInfo { get; set; }

        /// <summary>
        /// goodsInfo starts as an empty list, so items can be added at once. An entry built here
        /// and never given goods keeps that empty list rather than null.
        /// </summary>
        public MerLstItem()
        {
            goodsInfo = new List<GoodsInfoItem>();
        }
    }
    public class OrderDetailList
    {
        /// <summary>
        /// 102 支付铁路机构
        /// </summary>
        public string payType { get; set; }
        public PayItemInfo payItemInfo { get; set; }

        public List<MerLstItem> merLst { get; set; }
        public string orderAmt { get; set; }
        public string payAmt { get; set; }

        /// <summary>
        /// Both members are created here and start out empty. A new detail list therefore has zero
        /// merchant entries and a PayItemInfo whose fields are all null.
        /// </summary>
        public OrderDetailList()
        {
            merLst = new List<MerLstItem>();
            payItemInfo = new PayItemInfo();
        }
    }
    public class Body
    {
        public string charset { get; set; }
        public string orderType { get; set; }
        public string orderNumber { get; set; }
        public string quantity { get; set; }
        public string customerIp { get; set; }
        public string orderCurrency { get; set; }
        public string subject { get; set; }
        /// <summary>
        /// 支付渠道，必输
        /// 微信公众号(静态二维码) 21
        /// 微信扫码 22
        /// 微信app支付 23
        /// </summary>
        public string channel { get; set; }

        /// <summary>
        /// 订单发送时间YYYYMMDD
        /// </summary>
        public string orderSendTime { get; set; }

        /// <summary>
        /// 订单金额，精度2位,不能带小数点，和ordelAmt相同
        /// </summary>
        public string orderAmt { get; set; }

        /// <summary>
        /// 接口版本号，必输，默认为1.0
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// payAmt has no format of its own in this type. orderAmt's comment asks for two-decimal
        /// precision without a decimal point, so an amount of 12.34 would be written as "1234". The
        /// same care falls on payAmt, since neither is validated here.
        /// </summary>
        public string payAmt { get; set; }

        /// <summary>
        /// 后台通知地址
        /// </summary>
        public string backEndUrl { get; set; }
        public OrderDetailList orderDetailList { get; set; }
        /// <summary>
        /// 前台回调通知地
        /// </summary>
        public string frontEndUrl { get; set; }
        public string price { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string merId { get; set; }
        public string mobileWay { get; set; }
        /// <summary>
        /// 微信公众号微信openid
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 支持微信支付
        /// </summary>
        public string paymentChannel { get; set; }
        /// <summary>
        /// Only orderDetailList is built here. The string fields stay null until the caller sets
        /// them, and the header belongs to WelraRexModel, not to Body.
        /// </summary>
        public Body()
        {
            orderDetailList = new OrderDetailList();
        }
    }
    /// <summary>
    /// Header has no constructor, so every one of these fields is null unless the caller assigns
    /// it.
    /// </summary>
    public class Header
    {
        public string accessToken { get; set; }
        public string appId { get; set; }
        public string appSecret { get; set; }
        public string charset { get; set; }
        public string devDataAppVersion { get; set; }
        public string devDataBrand { get; set; }
        public string devDataClientInfo { get; set; }
        public string devDataDevType { get; set; }
        public string devDataId { get; set; }
        public string devDataIsCrack { get; set; }
        public string devDataIsWifi { get; set; }
        public string devDataOsVersion { get; set; }
        public string devDataPhoneNo { get; set; }
        public string devDataPosX { get; set; }
        public string devDataPosY { get; set; }
        public string devFpId { get; set; }
        public string fmKey { get; set; }
        public string reqChan { get; set; }
        public string reqChanType { get; set; }
        public string requestId { get; set; }
        public string requestTime { get; set; }
        public string reserve { get; set; }
        public string signData { get; set; }
        public string srcSysDevId { get; set; }
        public string srcSysId { get; set; }
        public string srcSysIp { get; set; }
        public string userDevIp { get; set; }
        public string userId { get; set; }
        public string version { get; set; }
    }
    /// <summary>
    /// No constructor is declared and nothing in this file creates it. All fields are strings, so
    /// respCode and payStatus must be compared as text, not as numbers.
    /// </summary>
    public class ReturnData
    {
        /// <summary>
        /// 数据字符集
        /// </summary>
        public string charset { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        public string respDesc { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string orderNumber { get; set; }
        /// <summary>
        /// 商户客户号
        /// </summary>
        public string clientId { get; set; }
        /// <summary>
        /// 订单币种
        /// </summary>
        public string orderCurrency { get; set; }
        /// <summary>
        /// 订单发送时间
        /// </summary>
        public string orderSendTime { get; set; }
        /// <summary>
        /// 订单辅助信息，由客户自行定义
        /// </summary>
        public string orderSeqId { get; set; }
        /// <summary>
        /// 订单金额，精度2位
        /// </summary>
        public string orderAmt { get; set; }
        /// <summary>
        /// Despite the name, this is a single string, not a collection. Any list it carries stays
        /// in whatever text form was put into it.
        /// </summary>
        public string subOrderNumberList { get; set; }
        /// <summary>
        /// 交易类型1.4.1交易类型规范
        /// </summary>
        public string payType { get; set; }
        /// <summary>
        /// 交易类型编码1.4.1交易类型规范
        /// </summary>
        public string transType { get; set; }
        /// <summary>
        /// 支付流水号
        /// </summary>
        public string pagyTxnSsn { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string merId { get; set; }
        /// <summary>
        /// 订单支付状态1.4.2支付状态规范
        /// </summary>
        public string payStatus { get; set; }
        /// <summary>
        /// 响应编码1.4.3响应码规范
        /// </summary>
        public string respCode { get; set; }
        /// <summary>
        /// 交易发起的手机客户端平台类型1.4.4交易类型规范
        /// </summary>
        public string fetuareStatus { get; set; }
    }
}
