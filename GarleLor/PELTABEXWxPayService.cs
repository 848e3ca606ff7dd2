/*
 * Builds requests to the bank payment interface. AddOrder signs the order fields and returns a
 * redirect URL without sending anything. OrderQuery builds a query URL, fetches it with HttpGet
 * and returns the parsed reply only when ReturnCode is SUCCESS, otherwise it throws. Both take
 * merchant identifiers from app settings through PELTABEXCore.GetValue and use GetWxParamFilter
 * for the query string. GetRandomString supplies the 32-character NonceStr from a 32-symbol
 * alphabet.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarleLor
{
    public class PELTABEXWxPayService
    {
        /// <summary>
        /// 获取一个随机串
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        private static string GetRandomString(int length)
        {
            // A length of zero or less gives an empty string rather than an exception.
            if (length < 1)
            {
                return string.Empty;
            }
            System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create();
            byte[] buf = new byte[8];
            // The mask 31 picks the lowest five bits, a value from 0 to 31 that indexes the
            // 32-character table below.
            ulong range = 31;//31=11111
            ulong number = 0;//生成的随机数
            int offset = 0;

            System.Text.StringBuilder builder = new System.Text.StringBuilder(((length / 5) + 1) * 5);
            // Each pass draws 8 random bytes and keeps 40 bits, good for up to eight characters.
            // The inner loop stops as soon as the remaining value is 0, so a draw may give fewer,
            // and the loop keeps drawing until length is reached. For length 32 that is at least
            // four draws.
            while (builder.Length < length)
            {
                random.GetBytes(buf);
                // Zeroing the top three bytes leaves 5 × 8 = 40 bits, exactly eight 5-bit groups.
                buf[5] = buf[6] = buf[7] = 0;//40位刚好可以分成8份5位
                //数值的8 个字节分别依次赋值给ulong,然后右移动直到为0
                number = BitConverter.ToUInt64(buf, 0);
                //循环移动，直到number为0，或者builder的长度大于 length
                while (number > 0 && builder.Length < length)
                {
                    //number&range后得到最低的5bit的值，产生一个0~31之间的数
                    offset = (int)(range & number);

                    //随机数取自stringTable 中
                    builder.Append("ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[offset]);
                    //右移5位
                    number >>= 5;
                }
            }
            // Characters are added one at a time and checked against length, so the result always
            // has exactly length characters.
            return builder.ToString();
        }

        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="total_fee">金额</param>
        /// <param name="out_trade_no">订单号</param>
        /// <param name="body">商品描述</param>
        /// <param name="notify_url">回调地址</param>
        public string AddOrder(string total_fee, string out_trade_no, string body, string notify_url, string returnUrl)
        {
            // The first eight fields, including the four added just below, are the ones covered by
            // the signature.
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                { "SubMchId",  PELTABEXCore.GetValue("xzrcu_merId")},
                { "TransAmount",    total_fee},
                { "MerchantSeqNo",    out_trade_no},
                { "TransChannelId",     "11"}
            };
            // The merchant time is taken from the server clock at the moment of signing, to the
            // second.
            dic.Add("MerchantDateTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
            dic.Add("NonceStr", GetRandomString(32));
            dic.Add("ReturnUrl", returnUrl);
            dic.Add("NotifyUrl", notify_url);
            // Signed with the app key appended. sign is added only after this call, so it never
            // signs itself.
            string strSign = PELTABEXUtil.Md5Encryption(dic, true);

            dic.Add("sign", strSign);

            // ChannelMchid, Brno and Goods are added after signing and so are not covered by sign.
            // Goods is empty, so GetWxParamFilter drops it from the URL.
            dic.Add("ChannelMchid", PELTABEXCore.GetValue("xzrcu_channelMchid"));
            dic.Add("Brno", PELTABEXCore.GetValue("xzrcu_brno"));
            dic.Add("Goods", "");


            // The same sorting as the signature, but with URL-escaped values, so the bank can
            // rebuild the signed text from the query string.
            string strEntry = PELTABEXUtil.GetWxParamFilter(dic);
            string urladdr = PELTABEXCore.GetValue("xzrcu_interfaceUrl") + "?" + strEntry;
            PELTABEXCore.LogResult("下单请求报文:" + strEntry, "示例银行支付类");
            // Only the URL is returned and logged; the caller must send or redirect to it, and no
            // request is made here.
            return urladdr;

        }

        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <returns></returns>
        public Dictionary<string, string> OrderQuery(string out_trade_no, string strOrderTime)
        {
            
            // No sign field is computed for the query; the parameters go out as they are.
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                { "MerchantOrigDate",  strOrderTime},
                { "MerchantOrigSeqNo",    out_trade_no},
                  { "SubMchId",  PELTABEXCore.GetValue("xzrcu_merId")},
                { "TransChannelId",     "11"},                
            };           
            // A fresh nonce on each call makes every query URL different, even for the same order.
            dic.Add("NonceStr", GetRandomString(32));            
            dic.Add("ChannelMchid", PELTABEXCore.GetValue("xzrcu_channelMchid"));
            dic.Add("Brno", PELTABEXCore.GetValue("xzrcu_brno"));

            string strEntry = PELTABEXUtil.GetWxParamFilter(dic);
            string strQueryUrl = PELTABEXCore.GetValue("xzrcu_orderQueryInterface") + "?" + strEntry;
            PELTABEXCore.LogResult("订单查询请求报文:" + strQueryUrl, "示例银行支付类");
            // A network failure or HTTP error status propagates from HttpGet as an exception;
            // nothing is caught here.
            string strReturnJson = PELTABEXUtil.HttpGet(strQueryUrl);
            PELTABEXCore.LogResult("订单查询返回报文:" + strReturnJson, "示例银行支付类");

            // The reply must be a flat JSON object whose values map to strings; nested objects
            // make deserialization throw.
            Dictionary<string, string> result = (Dictionary<string, string>)JsonConvert.DeserializeObject(strReturnJson, typeof(Dictionary<string, string>));
            // A reply without ReturnCode makes the indexer throw KeyNotFoundException, not
            // NoLogException.
            if ("SUCCESS".Equals(result["ReturnCode"]))
            {
                return result;
            }
            else
            {
                // Any other ReturnCode is turned into NoLogException carrying ReturnMsg, so the
                // caller's catch gets the bank's message.
                throw new NoLogException(result["ReturnMsg"].ToString());
            }

        }
    }
}
