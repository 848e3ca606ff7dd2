/*
 * Sends two kinds of signed request to a payment gateway, an order status query and an order
 * close, and returns the gateway's response fields as a string dictionary. Both methods follow the
 * same path: read the URL, keys and merchant IDs from configuration through IXNEDORCore.GetValue,
 * and wrap the fields as {"request": {...}} in JSON. They then sign that exact text with
 * SM2Util.Sign and post it through UtilHelper.GetPostRSAGM. The returned "data" text is checked
 * against "sign" with the gateway public key before it is parsed. No state is kept between calls;
 * settings are read again on each call, and each failure stage throws NoLogException with its own
 * message.
 */
using DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using CalbeZo.GalleNixCore;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Utility;

namespace CalbeZo
{
    /// <summary>
    /// Both methods repeat the same sign, send, verify and parse sequence, so a change to the
    /// envelope or checks must be made in both.
    /// </summary>
    public class IXNEDORWxPayService
    {
        //查询订单
        public Dictionary<string, string> OrderQuery(string out_trade_no, string strOrderTime, string strQueryType = "订单查询")
        {
            //读取参数
            string strReqUrl = IXNEDORCore.GetValue("gallenix_interfaceUrl");
            // The private key signs outgoing text; the gateway public key verifies incoming text,
            // so swapping them makes every verification fail.
            string strPrivateKey = IXNEDORCore.GetValue("gallenix_private_key");
            string strGallenixPublicKey = IXNEDORCore.GetValue("gallenix_pub_key");
            string strTemId = IXNEDORCore.GetValue("gallenix_temId");
            string strMerId = IXNEDORCore.GetValue("gallenix_merId");
            string strGmFilePath = IXNEDORCore.GetValue("gallenix_gm_file");

            // The outer object holds only the "request" entry, so the serialized body has the
            // shape {"request": {...}} with string values.
            var parameters = new Dictionary<String, Object>();//请求参数Dictionary
            var request = new Dictionary<String, String>();
            parameters.Add("request", request);
            request.Add("service", "QueryTrxState");//查询类型服务
            // For a query, tradeNo and seqNo both carry the caller's order number unchanged.
            request.Add("tradeNo", out_trade_no);//原请求流水号（订单号）
            request.Add("tranCode", "050003");//交易代码
            request.Add("seqNo", out_trade_no);//本次交易请求流水号
            request.Add("temId", strTemId);//商户模板ID
            request.Add("txnTime", strOrderTime);//本次交易请求日期 yyyyMMddHHmmss
            request.Add("merId", strMerId);//商户ID

            //支付
            string strPostData = JsonConvert.SerializeObject(parameters);//将请求参数对象转为json字符串

            IXNEDORCore.LogResult(strQueryType + "-请求地址：" + strReqUrl, "示例银行支付类");
            IXNEDORCore.LogResult(strQueryType + "-请求报文：" + strPostData, "示例银行支付类");
            // The logged digest is computed from the same string that is signed and posted, which
            // lets the logs be compared with the gateway's view.
            IXNEDORCore.LogResult(strQueryType + "-Hash摘要：" + SM2Util.GetDigestSHA256(strPostData), "示例银行支付类");

            //请求报文加签
            string strSign = SM2Util.Sign(strPostData, strPrivateKey);//报文签名
            IXNEDORCore.LogResult(strQueryType + "-报文加签：" + strSign, "示例银行支付类");

            //调用国密网银
            var data = UtilHelper.GetPostRSAGM(strReqUrl, strSign, strPostData, strGmFilePath);

            // An empty result from the post is treated as a transport failure; a non-empty result
            // must contain both "sign" and "data".
            if (data.Count > 0)
            {
                var strReturnSign = data["sign"].ToString();//获取返回的签名(摘要)信息
                IXNEDORCore.LogResult(strQueryType + "-返回银行签名：" + strReturnSign, "示例银行支付类");

                var strReturnJson = data["data"].ToString();//获取返回的原始报文信息  
                IXNEDORCore.LogResult(strQueryType + "-返回银行报文：" + strReturnJson, "示例银行支付类");

                // Verification runs on the raw returned text before any parsing, since
                // re-serializing it could change the bytes the signature covers.
                bool bVerifyFlag = SM2Util.Verify(strReturnJson, strGallenixPublicKey, strReturnSign);//验签
                IXNEDORCore.LogResult(strQueryType + "-验签Hash摘要：" + SM2Util.GetDigestSHA256(strReturnJson), "示例银行支付类");

                if (bVerifyFlag)
                {
                    IXNEDORCore.LogResult(bVerifyFlag.ToString() + "：" + strQueryType + "验签成功！", "示例银行支付类");
                    // Parsing happens only after a valid signature, so unverified content never
                    // reaches the caller.
                    var returnData = JsonConvert.DeserializeObject(strReturnJson, typeof(Dictionary<string, Object>)) as Dictionary<string, Object>;

                    if (returnData.Count > 0)
                    {
                        // The value under "response" may be a nested object or a JSON string;
                        // ToString gives JSON text in either case, and it is parsed again into
                        // flat string pairs.
                        var jsonRsp = returnData["response"].ToString();
                        return JsonConvert.DeserializeObject(jsonRsp, typeof(Dictionary<string, string>)) as Dictionary<string, string>;
                    }
                    else
                    {
                        // A verified but empty object ends here; a non-empty object lacking
                        // "response" instead throws from the indexer above.
                        throw new NoLogException(strQueryType + "-接口调用失败");
                    }
                }
                else
                {
                    throw new NoLogException(strQueryType + "-验签失败");
                }
            }
            else
            {
                throw new NoLogException(strQueryType + "-接口请求失败");
            }
        }

        //关闭订单
        public Dictionary<string, string> CloseOrder(string out_trade_no, string strOrderTime)
        {
            //读取参数
            string strReqUrl = IXNEDORCore.GetValue("gallenix_interfaceUrl");
            string strPrivateKey = IXNEDORCore.GetValue("gallenix_private_key");
            string strGallenixPublicKey = IXNEDORCore.GetValue("gallenix_pub_key");
            string strTemId = IXNEDORCore.GetValue("gallenix_temId");
            string strMerId = IXNEDORCore.GetValue("gallenix_merId");
            // Only the close request sends a notify URL; the query does not read it.
            string strNotifyUrl = IXNEDORCore.GetValue("gallenix_notify_url");
            string strGmFilePath = IXNEDORCore.GetValue("gallenix_gm_file");

            var parameters = new Dictionary<String, Object>();//请求参数Dictionary
            var request = new Dictionary<String, String>();
            parameters.Add("request", request);
            request.Add("service", "CloseOrder");//关闭订单服务
            // The close gets its own trade number derived from the order, e.g. "A123" becomes
            // "Close-A123", while originTradeNo and seqNo keep "A123".
            string strCloseTradeNo = "Close-" + out_trade_no;
            request.Add("tradeNo", strCloseTradeNo);//本次交易请求流水号
            request.Add("originTradeNo", out_trade_no);//原请求流水号
            request.Add("notifyUrl", strNotifyUrl);//异步通知地址
            request.Add("tranCode", "200102");//交易代码:关闭订单交易
            request.Add("seqNo", out_trade_no);//交易请求流水号
            request.Add("temId", strTemId);//商户模板ID
            request.Add("txnTime", strOrderTime);//本次交易请求日期 yyyyMMddHHmmss
            request.Add("merId", strMerId);//商户ID

            // The JSON is produced once and that single string is both signed and posted; editing
            // it after signing would break the signature.
            string strPostData = JsonConvert.SerializeObject(parameters);//将请求参数对象转为json字符串

            IXNEDORCore.LogResult("关闭订单地址：" + strReqUrl, "示例银行支付类");
            IXNEDORCore.LogResult("关闭订单-请求报文：" + strPostData, "示例银行支付类");
            IXNEDORCore.LogResult("关闭订单Hash摘要：" + SM2Util.GetDigestSHA256(strPostData), "示例银行支付类");

            //请求报文加签
            string strSign = SM2Util.Sign(strPostData, strPrivateKey);//报文签名
            IXNEDORCore.LogResult("关闭订单-报文加签：" + strSign, "示例银行支付类");

            //调用国密网银
            var data = UtilHelper.GetPostRSAGM(strReqUrl, strSign, strPostData, strGmFilePath);

            if (data.Count > 0)
            {
                var strReturnSign = data["sign"].ToString();//获取返回的签名(摘要)信息
                IXNEDORCore.LogResult("关闭订单-返回银行签名：" + strReturnSign, "示例银行支付类");

                var strReturnJson = data["data"].ToString();//获取返回的原始报文信息  
                IXNEDORCore.LogResult("关闭订单-返回银行报文：" + strReturnJson, "示例银行支付类");

                // As in the query, the signature is checked against the unparsed text.
                bool bVerifyFlag = SM2Util.Verify(strReturnJson, strGallenixPublicKey, strReturnSign);//验签
                IXNEDORCore.LogResult("关闭订单验签Hash摘要：" + SM2Util.GetDigestSHA256(strReturnJson), "示例银行支付类");

                if (bVerifyFlag)
                {
                    IXNEDORCore.LogResult(bVerifyFlag.ToString() + "：关闭订单验签成功！", "示例银行支付类");
                    var returnData = JsonConvert.DeserializeObject(strReturnJson,
                    typeof(Dictionary<string, Object>)) as Dictionary<string, Object>;
                    if (returnData.Count > 0)
                    {
                        // Returns the gateway's close result fields; the caller decides whether
                        // the close succeeded.
                        var jsonRsp = returnData["response"].ToString();
                        return JsonConvert.DeserializeObject(jsonRsp, typeof(Dictionary<string, string>)) as Dictionary<string, string>;
                    }
                    else
                    {
                        throw new NoLogException("关闭订单-接口调用失败");
                    }
                }
                else
                {
                    throw new NoLogException("关闭订单-验签失败");
                }
            }
            else
            {
                // Reached when the post returns no entries, before any signature is read.
                throw new NoLogException("关闭订单-接口请求失败");
            }
        }

    }
}
