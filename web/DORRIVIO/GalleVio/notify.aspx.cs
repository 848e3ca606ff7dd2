/*
 * Handles an asynchronous payment notice posted as form fields: it logs every field, requires a
 * sign field, and proceeds only when resp_code is "00000000" and the signature checks out over the
 * raw resp_data text. For a verified channel notice (notify_type 1) with trans_stat "S", it
 * compares the stored order amount with trans_amt and, on a match, records the payment through
 * DAL, writes split-account rows, and may request an electronic invoice. The plain-text reply
 * tells the sender the outcome: "RECV_ORD_ID_" plus the order number after a verified notice,
 * "fail" on a bad signature or a thrown error, and fixed messages otherwise.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using GalleVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

    public partial class DORRIVIO_GalleVio_notify : System.Web.UI.Page
    {
        /// <summary>
        /// Runs the whole notice flow on each request and writes exactly one reply before
        /// returning.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string private_key = GalleVio.GalleVioCore.GetValue("gallevio_private_key");
            // Only the public key is passed on, to the signature check on resp_data further down.
            string pub_key = GalleVio.GalleVioCore.GetValue("gallevio_public_key");
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            //遍历汇付天下回调的参数，并验证签名
            for (int i = 0; i < Request.Form.Count; i++)
            {
                // Form keys in a NameValueCollection are unique, so Add does not meet a duplicate;
                // a field posted twice arrives as one comma-joined value.
                parameters.Add(Request.Form.Keys[i], Request.Form[i].ToString());
            }

            string strTest = "";
            // Builds one log line in the form "key:value---," per field, so fields a=1 and b=2
            // give "a:1---,b:2---,"; it is written before any check, so rejected notices are
            // logged too.
            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                strTest = strTest + kvp.Key + ":" + kvp.Value + "---,";
            }
            GalleVioCore.LogResult("异步回调strTest:" + strTest, "汇付天下支付类");

            // A request with no form fields skips all checks and gets the fixed message written at
            // the end of the method.
            if (parameters.Count > 0)
            {
                // A missing sign field is rejected at once with "error", before any other field is
                // looked at.
                if (!parameters.ContainsKey("sign"))
                {
                    GalleVioCore.LogResult("没有签名", "汇付天下支付类");
                    Response.Write("error");
                    return;
                }

                //判断必要参数是否为空
                string strResp_desc = string.Empty;//响应描述
                string strResp_code = string.Empty;//响应码
                string strSign = string.Empty;//签名
                string strResp_data = string.Empty;//响应数据
                // The four values are read only when all four keys exist; if any is missing, all
                // stay empty, so resp_code "" fails the check below and the request ends in the
                // "接口调用失败" branch.
                if (parameters.ContainsKey("resp_desc") &&
                    parameters.ContainsKey("resp_code") &&
                    parameters.ContainsKey("sign") &&
                    parameters.ContainsKey("resp_data"))
                {
                    parameters.TryGetValue("resp_desc", out strResp_desc);
                    parameters.TryGetValue("resp_code", out strResp_code);
                    parameters.TryGetValue("sign", out strSign);
                    parameters.TryGetValue("resp_data", out strResp_data);
                }

                // Only this exact resp_code continues; any other code, including an empty one, is
                // answered with the fixed message in the else branch.
                if (strResp_code == "00000000")
                {
                    GalleVio.RetNotify notifyData = new GalleVio.RetNotify();
                    // resp_data is parsed before its signature is checked; the parsed object is
                    // read only after a successful check.
                    notifyData = JsonConvert.DeserializeObject<GalleVio.RetNotify>(strResp_data);
                    // The signature is checked against the raw resp_data string as received, not
                    // against the parsed object, using SHA256 and UTF-8 as the named options.
                    bool result = RsaUtils.verfySign(pub_key, strSign, strResp_data, "SHA256", "UTF-8");//验签
                    if (result)
                    {
                        string strTrans_stat = notifyData.trans_stat;//交易结果  I-初始  P-处理中  S-交易成功  F-交易失败
                        string strSub_resp_desc = notifyData.sub_resp_desc;//交易结果描述
                        string strBank_message = notifyData.bank_message;//银行返回描述
                        string strTxnOrderId = notifyData.req_seq_id;//请求流水号
                        string strRespTxnSsn = notifyData.out_trans_id;//汇付天下交易流水号
                        string strSettleAmt = notifyData.trans_amt;//汇付天下交易金额
                        int iNotify_type = notifyData.notify_type;//异步通知类型
                        // Only type 1 notices change any data; type 2 and other types are just
                        // logged and then acknowledged like the rest.
                        if (iNotify_type == 1)
                        {
                            GalleVio.GalleVioCore.LogResult("通知类型:通道通知", "汇付天下支付类");
                            if (strTrans_stat == "S")
                            {
                                // Reads the stored amount for req_seq_id; a blank result is
                                // treated below as an unknown order, which is logged and still
                                // acknowledged.
                                string strActualFee = new DAL().GetFieldByWhere("FDEBITTOTAL", "SCHOOL_SKFREE", "MARKETBH", strTxnOrderId);
                                GalleVio.GalleVioCore.LogResult("异步通知订单支付成功返回记录：订单号strTxnOrderId:" + strTxnOrderId + ",交易单号strRespTxnSsn:" + strRespTxnSsn + ",金额strSettleAmt:" + strSettleAmt, "汇付天下支付类");
                                if (string.IsNullOrWhiteSpace(strActualFee))
                                {
                                    GalleVio.GalleVioCore.LogResult("异步通知订单strTxnOrderId:" + strTxnOrderId + "不存在strActual_Fee:" + strActualFee, "汇付天下支付类");
                                }
                                else
                                {
                                    // Rounds the stored amount to two places and formats it as
                                    // text, because the match with trans_amt below is a string
                                    // comparison: a stored 12.5 becomes "12.50" and matches
                                    // "12.50" but not "12.5".
                                    string strActualFees = decimal.Round(decimal.Parse(strActualFee), 2).ToString("0.00");
                                    GalleVio.GalleVioCore.LogResult("strActualFees:" + strActualFees, "汇付天下支付类");
                                    if (strActualFees == strSettleAmt)
                                    {
                                        try
                                        {
                                            // Item1 is treated as the order-update status, with 1
                                            // meaning recorded, and Item2 as the bill id used for
                                            // invoicing later.
                                            Tuple<int, int, string,string> result1 = new DAL().SuccReturn(strTxnOrderId, strRespTxnSsn);
                                            GalleVio.GalleVioCore.LogResult("TRADE_FINISHED执行用户支付trade_no:" + strRespTxnSsn + ",out_trade_no:" + strTxnOrderId + ",message:" + result1.Item1 + ",billid:" + result1.Item2, "汇付天下支付类");

                                            // When the order was not marked paid, the notice is
                                            // still kept in the local transaction log, provided
                                            // out_trans_id is present; splitting below runs either
                                            // way.
                                            if (result1.Item1 != 1)
                                            {
                                                GalleVio.GalleVioCore.LogResult("TRADE_FINISHED:付款成功，修改" + strTxnOrderId + "订单未成功，错误代码为：" + result1.Item1 + "请联系管理员！", "汇付天下支付类");
                                                if (!string.IsNullOrWhiteSpace(strRespTxnSsn))
                                                {
                                                    int iFlag = new DAL().SaveOrder(strTxnOrderId, strRespTxnSsn, strSettleAmt);//插入汇付天下交易日志表
                                                    // SaveOrder returning more than zero counts as
                                                    // written; anything else is only logged.
                                                    if (iFlag > 0)
                                                    {
                                                        GalleVio.GalleVioCore.LogResultOS("订单支付日志，写入成功:" + iFlag, "汇付天下支付类");
                                                    }
                                                    else
                                                    {
                                                        GalleVio.GalleVioCore.LogResultOS("订单支付日志，写入失败:" + iFlag, "汇付天下支付类");
                                                    }
                                                }

                                            }

                                            //处理分账记录
                                            //开始分账
                                            List<Acct_infosItem> acct_infos = new List<Acct_infosItem>();
                                            acct_infos = notifyData.acct_split_bunch.acct_infos;
                                            string fee_acct_date = notifyData.acct_split_bunch.fee_acct_date;
                                            string fee_acct_id = notifyData.acct_split_bunch.fee_acct_id;
                                            string fee_amt = notifyData.acct_split_bunch.fee_amt;
                                            string fee_gallevio_id = notifyData.acct_split_bunch.fee_gallevio_id;

                                            DAL dalProrate = new DAL();
                                            // Writes the split header for the order; detail rows
                                            // are written only when this returns more than zero.
                                            int flagProrate = dalProrate.SaveProrate(notifyData.req_seq_id, strSettleAmt);
                                            GalleVio.GalleVioCore.LogResult("分账信息写入主表状态：" + flagProrate, "汇付天下支付类");
                                            if (flagProrate > 0)
                                            {
                                                string strFlag = string.Empty;
                                                foreach (var item in acct_infos)
                                                {
                                                    // A blank div_amt counts as 0, and entries of zero
                                                    // or less are skipped; text that does not parse
                                                    // throws and is caught below, answering "fail".
                                                    decimal amt = string.IsNullOrWhiteSpace(item.div_amt) ? 0 : decimal.Parse(item.div_amt);
                                                    if (amt > 0)
                                                    {
                                                        System.Data.DataSet configDS = new DAL().GetProrateConfig(notifyData.req_seq_id, item.gallevio_id);
                                                        // Only the first row of the first table is read; an
                                                        // order and account with no config row is logged and
                                                        // skipped without a detail row.
                                                        if (configDS != null && configDS.Tables[0].Rows.Count > 0)
                                                        {
                                                            // Blank FMONEY values default to "0", and blank name
                                                            // or type columns default to placeholder labels, so
                                                            // the detail insert always gets non-empty text.
                                                            string strMoney1 = string.IsNullOrWhiteSpace(configDS.Tables[0].Rows[0]["FMONEY1"].ToString()) ? "0" : configDS.Tables[0].Rows[0]["FMONEY1"].ToString();//手续费
                                                            string strMoney2 = string.IsNullOrWhiteSpace(configDS.Tables[0].Rows[0]["FMONEY2"].ToString()) ? "0" : configDS.Tables[0].Rows[0]["FMONEY2"].ToString();//校园卡
                                                            string strMoney3 = string.IsNullOrWhiteSpace(configDS.Tables[0].Rows[0]["FMONEY3"].ToString()) ? "0" : configDS.Tables[0].Rows[0]["FMONEY3"].ToString();//账户实际所得金额
                                                            string strItemName = string.IsNullOrWhiteSpace(configDS.Tables[0].Rows[0]["ItemName"].ToString()) ? "设置项目名称" : configDS.Tables[0].Rows[0]["ItemName"].ToString();//项目名称
                                                            string strFType = string.IsNullOrWhiteSpace(configDS.Tables[0].Rows[0]["FTYPE"].ToString()) ? "设置项目类别" : configDS.Tables[0].Rows[0]["FTYPE"].ToString();//项目类别
                                                            // The amounts are passed in the order FMONEY1,
                                                            // FMONEY3, FMONEY2 after the name fields.
                                                            int flagInsertProrate = dalProrate.SaveProrateRecord(notifyData.req_seq_id, item.gallevio_id, item.div_amt, strMoney1, strMoney3, strMoney2, strItemName, strFType);//插入分账日志记录表     
                                                            if (flagInsertProrate < 1)
                                                            {
                                                                // Failed inserts are collected as "|"-separated
                                                                // entries so all of them appear in one log line
                                                                // after the loop instead of stopping it.
                                                                strFlag = strFlag + "订单号:" + notifyData.req_seq_id + ",分账号: " + item.gallevio_id + ",失败状态：" + flagInsertProrate.ToString() + "|";
                                                            }

                                                        }
                                                        else
                                                        {
                                                            GalleVio.GalleVioCore.LogResult("未找到分账信息", "汇付天下支付类");
                                                        }

                                                    }
                                                }

                                                if (!string.IsNullOrWhiteSpace(strFlag))
                                                {
                                                    GalleVio.GalleVioCore.LogResult("分账信息写入明细表状态：" + strFlag, "汇付天下支付类");
                                                }
                                            }



                                            string strIsUseElectronicBill = ConfigHelper.GetValue("IsUseElectronicBill");
                                            // An invoice is requested only when the configured
                                            // value is exactly "0" and SuccReturn marked the order
                                            // paid. Any other value, including a missing setting,
                                            // skips invoicing.
                                            if (strIsUseElectronicBill == "0" && result1.Item1 == 1)
                                            {
                                                //开电子票
                                                string strUri = ConfigHelper.GetValue("interfaceUrl");
                                                // The invoice endpoint is the configured base
                                                // address with this fixed path appended.
                                                strUri += "/WJJTYS/InvoiceBill";
                                                string strAppKey = ConfigHelper.GetValue("appKey");
                                                // The bill id from SuccReturn is what identifies the
                                                // payment to the invoice service.
                                                Int32 iBILLING = result1.Item2;

                                                // Builds the request body from the app key and bill
                                                // id, posts it as JSON, and parses the reply; any
                                                // error in posting or parsing is caught below and
                                                // answered "fail".
                                                JObject jsonResult = JObject.Parse(UtilHelper.GetPostStr(strUri, UtilHelper.ToJson(UtilHelper.GetPostData(strAppKey, iBILLING))));
                                                GalleVio.GalleVioCore.LogResult(jsonResult.ToString(), "汇付天下支付类");
                                                int code = Convert.ToInt32(jsonResult["code"]);
                                                string message = jsonResult["msg"].ToString();
                                                // A code of 0 counts as issued; any other code only
                                                // logs msg, and the notice is still acknowledged.
                                                if (code == 0)
                                                {
                                                    // Stores the two invoice fields joined by a comma,
                                                    // so "A1" and "B2" become "A1,B2".
                                                    string billCode = jsonResult["data"]["pBillNo"].ToString() + "," + jsonResult["data"]["pBillCode"].ToString();
                                                    GalleVio.GalleVioCore.LogResult("strBillCode:" + billCode, "汇付天下支付类");
                                                    // The bill id is passed back as text along with the
                                                    // joined invoice fields.
                                                    Tuple<int, string> result_BillSucc = new DAL().UpdateBillSuccReturn(result1.Item2.ToString(), billCode);
                                                    GalleVio.GalleVioCore.LogResult("开票成功响应状态:" + result_BillSucc.Item1 + ",相应消息:" + result_BillSucc.Item2, "汇付天下支付类");
                                                }
                                                else
                                                {
                                                    GalleVio.GalleVioCore.LogResult(message, "汇付天下支付类");
                                                }
                                            }

                                            // Logged once the recording, splitting and invoicing
                                            // steps have finished without an exception.
                                            GalleVio.GalleVioCore.LogResult("TRADE_FINISHED执行用户支付message:" + result1.Item1 + ",billid:" + result1.Item2, "汇付天下支付类");
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any exception in marking the order paid, splitting
                                            // or invoicing is logged and answered "fail", so the
                                            // notice is sent again.
                                            GalleVio.GalleVioCore.LogResult("TRADE_FINISHED:" + ex.ToString(), "汇付天下支付类");
                                            // "fail" is written instead of the acknowledgement,
                                            // and the method returns before reaching it.
                                            Response.Write("fail");
                                            return;
                                        }

                                    }
                                    else
                                    {
                                        // A mismatch records nothing and only logs; the notice is
                                        // still acknowledged below.
                                        GalleVio.GalleVioCore.LogResult("金额不对", "汇付天下支付类");
                                    }

                                }
                            }
                            else
                            {
                                // Notices with a status other than "S" are only logged.
                                GalleVio.GalleVioCore.LogResult("其它没收到成功通知:不操作:" + strTrans_stat, "汇付天下支付类");
                            }
                        }
                        else if (iNotify_type == 2)
                        {
                            GalleVio.GalleVioCore.LogResult("通知类型:账务通知", "汇付天下支付类");
                        }
                        else
                        {
                            GalleVio.GalleVioCore.LogResult("通知类型iNotify_type:" + iNotify_type, "汇付天下支付类");
                        }
                        // This acknowledgement is sent after any verified notice, whatever the
                        // notify type, trans_stat or amount check result, unless recording the
                        // payment threw ("fail" above).
                        string gallevio_Notiyf = "RECV_ORD_ID_" + strTxnOrderId;
                        // The reply repeats req_seq_id, so order "ORD1" is answered
                        // "RECV_ORD_ID_ORD1".
                        Response.Write(gallevio_Notiyf);
                        return;       
                    }
                    else
                    {
                        // A failed check writes "fail" and makes no data changes, even though
                        // resp_data has already been parsed.
                        GalleVioCore.LogResult("验签失败", "汇付天下支付类");
                        Response.Write("fail");
                        return;
                    }

                }
                else
                {
                    // Reached for any resp_code other than "00000000", including the empty value
                    // left when a required field was missing.
                    GalleVioCore.LogResult("接口调用失败", "汇付天下支付类");
                    Response.Write("接口调用失败");
                    return;
                }

            }
            else
            {
                // Reached when the form had no fields at all.
                GalleVioCore.LogResult("无通知参数", "汇付天下支付类");
                Response.Write("无通知参数");
            }

        }
    }
