/*
 * Builds order-creation, order-query and order-close requests for a payment gateway. Each request
 * is a dictionary of values read through CcbCore.GetValue plus the caller's trade number. Each one
 * is handed to DoRequest, which signs it with the configured private key, posts it as JSON, and
 * parses the JSON reply. DoRequest then checks the reply's signature with the configured public
 * key, and either returns the reply or throws NoLogException. Query and close use the same journal
 * number derived from the trade number that order creation uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Utility;
using System.Collections;
using System.Security.Cryptography;
using Newtonsoft.Json;

/// <summary>
/// 支付service类
/// </summary>
namespace CcbBank
{
    /// <summary>
    /// Holds no fields; every call reads its settings through CcbCore.GetValue at call time.
    /// </summary>
    public class CcbWxPayService
    {
        /// <summary>
        /// 统一下单
        /// </summary>
        /// <param name="total_fee"></param>
        /// <param name="out_trade_no"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="strIp"></param>
        /// <returns></returns>
        public Dictionary<string, object> CreateOrder(string total_fee, string out_trade_no, string subject,
            string body, string strIp, string strOpenID, string notify_url, string return_url, string remark,
            string strFITEMTYPE, string strParmArr)
        {
            // This merchant id is used only on the single sub-order, not on the main order.
            string ccb_mkt_Mrch_Id = CcbCore.GetValue("ccb_mkt_Mrch_Id");
            string strInterfaceUrl = CcbCore.GetValue("ccb_interfaceUrl") + "/online/direct/gatherPlaceorder";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("Ittparty_Stm_Id", CcbCore.GetValue("ccb_ittparty_stm_id"));
            parameters.Add("Py_Chnl_Cd", CcbCore.GetValue("ccb_py_chnl_cd"));
            // Reading the clock once means Ittparty_Tms and Clrg_Dt come from the same instant, so
            // a call just before midnight cannot get a timestamp from one day and a date from the
            // next.
            DateTime dtNow = DateTime.Now;
            parameters.Add("Ittparty_Tms", dtNow.ToString("yyyyMMddHHmmssfff"));
            // Suffixes keep the two numbers distinct: for out_trade_no "T100" the journal number
            // is "T10001" and the sub-order number is "T10002".
            parameters.Add("Ittparty_Jrnl_No", out_trade_no + "01");
            parameters.Add("Mkt_Id", CcbCore.GetValue("ccb_mkt_Id"));
            parameters.Add("Main_Ordr_No", out_trade_no);
            parameters.Add("Pymd_Cd", "03");
            parameters.Add("Py_Ordr_Tpcd", "04");
            parameters.Add("Ccy", "156");
            parameters.Add("Pgfc_Ret_Url_Adr", return_url);
            // total_fee is passed on as text, unparsed and unchecked, and is also reused as both
            // sub-order amounts.
            parameters.Add("Ordr_Tamt", total_fee);
            parameters.Add("Txn_Tamt", total_fee);
            parameters.Add("Clrg_Dt", dtNow.ToString("yyyyMMdd"));
            parameters.Add("Vno", CcbCore.GetValue("ccb_version"));

            List<Orderlist> Orderlist = new List<CcbBank.Orderlist>();
            Orderlist ordlist = new Orderlist();
            ordlist.Mkt_Mrch_Id = ccb_mkt_Mrch_Id;
            ordlist.Cmdty_Ordr_No = out_trade_no + "02";
            ordlist.Ordr_Amt = total_fee;
            ordlist.Txnamt = total_fee;

            // Split entries are built only when IsProrateAccUse is exactly "0"; otherwise Parlist
            // stays the empty list made by the Orderlist constructor. The summed split amounts are
            // not compared with total_fee.
            if (ConfigHelper.GetValue("IsProrateAccUse") == "0")
            {
                // If strParmArr is the JSON literal null, lsDetails is null and the grouping below
                // throws ArgumentNullException.
                List<Ccb_Pay_acct_infosItem> lsDetails = JsonConvert.DeserializeObject<List<Ccb_Pay_acct_infosItem>>(strParmArr);
                // Rows that share a gallevio_id are totalled into one split entry. For example, rows
                // (A, "10.00"), (B, "5"), (A, "2.50") give A=12.50 and B=5. Convert.ToDecimal uses
                // the current culture and throws on text it cannot parse.
                IEnumerable<GroupTotal<string, decimal>> teamInfo = (from tb in lsDetails
                                                            group tb by tb.gallevio_id into g
                                                            select new GroupTotal<string, decimal>(g.Key, g.Sum(a => Convert.ToDecimal(a.div_amt))));

                // Seq_No counts from 1 in the order the groups are enumerated, which is the order
                // each gallevio_id first appears in strParmArr.
                int Rowid = 0;
                foreach (var item in teamInfo)
                {
                    Rowid += 1;
                    Par_acct_list list = new Par_acct_list();
                    list.Seq_No = Rowid.ToString();
                    list.Mkt_Mrch_Id = item.Key;
                    // Decimal addition keeps the larger scale, so 10.00 + 2.50 prints as "12.50",
                    // formatted with the current culture.
                    list.Amt = item.Num.ToString();

                    ordlist.Parlist.Add(list);
                }
            }

            // Every order carries exactly one sub-order.
            Orderlist.Add(ordlist);
            parameters.Add("Orderlist", Orderlist);

            return DoRequest(parameters, strInterfaceUrl, "下单");
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> OrderQuery(string strOut_trade_no)
        {
            // Differs from CloseOrder only in the endpoint path and the log label; Py_Trn_No is
            // sent empty, so the order is identified by Main_Ordr_No and the "01" journal number.
            string strInterfaceUrl = CcbCore.GetValue("ccb_interfaceUrl") + "/online/direct/gatherEnquireOrder";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("Ittparty_Stm_Id", CcbCore.GetValue("ccb_ittparty_stm_id"));
            parameters.Add("Py_Chnl_Cd", CcbCore.GetValue("ccb_py_chnl_cd"));
            parameters.Add("Ittparty_Tms", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            parameters.Add("Ittparty_Jrnl_No", strOut_trade_no + "01");
            parameters.Add("Mkt_Id", CcbCore.GetValue("ccb_mkt_Id"));
            parameters.Add("Main_Ordr_No", strOut_trade_no);
            parameters.Add("Py_Trn_No", "");
            parameters.Add("Vno", CcbCore.GetValue("ccb_version"));

            return DoRequest(parameters, strInterfaceUrl, "订单查询");
        }

        /// <summary>
        /// 关闭订单
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> CloseOrder(string strOut_trade_no)
        {
            // Same parameter set as OrderQuery, posted to the cancel endpoint.
            string strInterfaceUrl = CcbCore.GetValue("ccb_interfaceUrl") + "/online/direct/cancelOrder";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("Ittparty_Stm_Id", CcbCore.GetValue("ccb_ittparty_stm_id"));
            parameters.Add("Py_Chnl_Cd", CcbCore.GetValue("ccb_py_chnl_cd"));
            parameters.Add("Ittparty_Tms", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            parameters.Add("Ittparty_Jrnl_No", strOut_trade_no + "01");
            parameters.Add("Mkt_Id", CcbCore.GetValue("ccb_mkt_Id"));
            parameters.Add("Main_Ordr_No", strOut_trade_no);
            parameters.Add("Py_Trn_No", "");
            parameters.Add("Vno", CcbCore.GetValue("ccb_version"));

            return DoRequest(parameters, strInterfaceUrl, "关闭订单");
        }

        /// <summary>
        /// 订单退款
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> OrderRefund(string out_trade_no, string strOrderTime, string strWxOrderId, string strActualRefundFees)
        {
            return null;
        }

        /// <summary>
        /// OrderTye only labels log lines and exception messages. On success the returned
        /// dictionary has Sign_Inf and Svc_Rsp_St removed.
        /// </summary>
        private Dictionary<string, object> DoRequest(Dictionary<string, object> param, string strInterfaceUrl, string OrderTye)
        {
            // The filtered map serves as both the signing input and the posted body, so the body
            // carries exactly the signed fields plus Sign_Inf.
            Dictionary<string, object> mapTosign = CcbUtil.BuildParamFilter(param);
            string strPrestr = CcbUtil.BuildParamStr(mapTosign);
            CcbCore.LogResult(OrderTye + "加签字符串:" + strPrestr, "建行支付类");

            string sign = CcbUtil.signWithRSASHA256(strPrestr, CcbCore.GetValue("ccb_private_key"), "UTF-8");
            // Sign_Inf is added only after the signing string is built, so the signature does not
            // cover itself.
            mapTosign.Add("Sign_Inf", sign);
            var strParam = JsonConvert.SerializeObject(mapTosign);
            CcbCore.LogResult(OrderTye + "请求报文:" + strParam, "建行支付类");

            var result = CcbUtil.GetPost(strInterfaceUrl, strParam);

            CcbCore.LogResult(OrderTye + "接口地址：" + strInterfaceUrl + "，请求返回数据：" + result, "建行支付类");

            // Nested objects or arrays in the reply come back as Json.NET token objects, not as
            // dictionaries. If the reply has no Svc_Rsp_St key, the lookup below throws
            // KeyNotFoundException.
            Dictionary<string, object> dicResult = (Dictionary<string, object>)JsonConvert.DeserializeObject(result, typeof(Dictionary<string, object>));

            // string.Equals(object) is true only when the value is the string "00"; any other type
            // or text takes the failure branch.
            if ("00".Equals(dicResult["Svc_Rsp_St"]))
            {
                //验签
                string strSign_Inf = dicResult["Sign_Inf"].ToString();
                // Both keys must be removed before the signing string is rebuilt, because the
                // bank's signature is checked against the remaining fields only.
                dicResult.Remove("Sign_Inf");
                dicResult.Remove("Svc_Rsp_St");
                string strPrestr2 = CcbUtil.BuildParamStr(CcbUtil.BuildParamFilter(dicResult));
                CcbCore.LogResult(OrderTye + "验签字符串:" + strPrestr2, "建行支付类");

                bool isValid = CcbUtil.verifySHA256(strPrestr2, strSign_Inf, CcbCore.GetValue("ccb_pub_key"), "UTF-8");
                CcbCore.LogResult(OrderTye + "验签isValid:" + isValid.ToString(), "建行支付类");

                if (isValid)
                {
                    return dicResult;
                }
                else
                {
                    throw new NoLogException(OrderTye + "验签失败");
                }
            }
            else
            {
                // Building this message needs both Svc_Rsp_Cd and Rsp_Inf in the reply; a missing
                // key throws KeyNotFoundException instead of NoLogException.
                throw new NoLogException(OrderTye + "服务响应码：" + dicResult["Svc_Rsp_Cd"].ToString() + "，响应信息：" + dicResult["Rsp_Inf"].ToString());
            }
        }
    }

    /// <summary>
    /// One row of the strParmArr JSON array. div_amt is text that CreateOrder parses with
    /// Convert.ToDecimal.
    /// </summary>
    public class Ccb_Pay_acct_infosItem
    {
        public string gallevio_id { get; set; }
        public string div_amt { get; set; }
    }

    /// <summary>
    /// One split entry in a sub-order's Parlist; all three values are sent as strings.
    /// </summary>
    public class Par_acct_list
    {
        public string Seq_No { get; set; }
        public string Mkt_Mrch_Id { get; set; }
        public string Amt { get; set; }
    }

    public class Orderlist
    {
        public string Cmdty_Ordr_No { get; set; }
        public string Sub_Ordr_Id { get; set; }
        public string Mkt_Mrch_Id { get; set; }
        public string Ordr_Amt { get; set; }
        public string Txnamt { get; set; }
        public List<Par_acct_list> Parlist { get; set; }

        /// <summary>
        /// Creating Parlist here lets CreateOrder add split entries without a null check, and keeps
        /// it an empty list when no split is configured.
        /// </summary>
        public Orderlist()
        {
            Parlist = new List<Par_acct_list>();
        }
    }
}
