/*
 * Handles an asynchronous payment notification that arrives as a JSON request body. The body is
 * read as UTF-8 and parsed into a dictionary. The handler checks that a signature and five order
 * fields are present, then verifies the signature over the remaining fields with the configured
 * public key. When the signature is valid and the status contains "2", it passes the order number,
 * transaction number and amount to Order.GetNotify. The reply's Svc_Rsp_St starts as "01" and
 * becomes "00" only after a valid signature.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using CcbBank;
using OrderApi;

public partial class DORRIVIO_Ccb_notify : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // This default reply goes back on every path that fails before signature verification
        // succeeds.
        string rtn = "{\"Svc_Rsp_St\":\"01\"}";
        string logFile = string.Empty;
        Dictionary<string, object> dtx = new Dictionary<string, object>();

        //获取异步通知参数
        Stream stream = Request.InputStream;
        int streamLength = 0;
        byte[] b = new byte[1024];
        StringBuilder dataSB = new StringBuilder();
        // Read returns 0 at the end of the body, and each chunk is decoded and appended in order.
        while ((streamLength = stream.Read(b, 0, 1024)) > 0)
        {
            dataSB.Append(System.Text.Encoding.UTF8.GetString(b, 0, streamLength));
        }
        //关闭流
        stream.Flush();
        stream.Close();
        stream.Dispose();

        string notifyData = dataSB.ToString();
        CcbCore.LogResult("异步通知返回报文 : " + notifyData, logFile);

        // An empty or whitespace body leaves dtx empty, which leads to the "no parameters" branch.
        if (!String.IsNullOrWhiteSpace(notifyData))
            dtx = (Dictionary<string, object>)JsonConvert.DeserializeObject(notifyData, typeof(Dictionary<string, object>));

        if (dtx.Count > 0)
        {
            if (!dtx.ContainsKey("Sign_Inf"))
            {
                CcbCore.LogResult("没有签名", logFile);
                Response.Write(rtn);
                return;
            }

            //验签
            object Sign_Inf = string.Empty;
            object Ordr_Stcd = string.Empty;
            object Main_Ordr_No = string.Empty;
            object Py_Trn_No = string.Empty;
            object Ordr_Amt = string.Empty;
            object Txnamt = string.Empty;

            // All six keys must be present; if any is missing, the reply stays "01".
            if (dtx.ContainsKey("Sign_Inf") &&
              dtx.ContainsKey("Ordr_Stcd") &&
              dtx.ContainsKey("Main_Ordr_No") &&
              dtx.ContainsKey("Py_Trn_No") &&
              dtx.ContainsKey("Ordr_Amt") &&
              dtx.ContainsKey("Txnamt")
           )
            {
                dtx.TryGetValue("Sign_Inf", out Sign_Inf);
                dtx.TryGetValue("Ordr_Stcd", out Ordr_Stcd);
                dtx.TryGetValue("Main_Ordr_No", out Main_Ordr_No);
                dtx.TryGetValue("Py_Trn_No", out Py_Trn_No);
                dtx.TryGetValue("Ordr_Amt", out Ordr_Amt);
                dtx.TryGetValue("Txnamt", out Txnamt);

                // Sign_Inf is removed first, so the string built from dtx does not include the
                // signature being checked.
                dtx.Remove("Sign_Inf");

                String signData2 = Convert.ToString(Sign_Inf);
                String beforeSignData = CcbUtil.BuildParamStr(dtx);

                CcbCore.LogResult("异步通知验签字符串:" + beforeSignData, logFile);

                //使用公钥验签
                bool isValid = CcbUtil.verifySHA256(beforeSignData, signData2, CcbCore.GetValue("ccb_pub_key"), "UTF-8" );

                CcbCore.LogResult("异步通知验签isValid:" + isValid, logFile);

                if (isValid)
                {
                    String Ordr_Stcd2 = Convert.ToString(Ordr_Stcd);
                    String Main_Ordr_No2 = Convert.ToString(Main_Ordr_No);
                    String Py_Trn_No2 = Convert.ToString(Py_Trn_No);

                    // Ordr_Amt and Txnamt must be numeric or convertible, otherwise
                    // Convert.ToDecimal throws.
                    Decimal Ordr_Amt2 = Convert.ToDecimal(Ordr_Amt);
                    Decimal Txnamt2 = Convert.ToDecimal(Txnamt);

                    // This is a substring test: "2" matches, and so would "12" or "20".
                    if (Ordr_Stcd2.Contains("2"))
                    {
                        //支付成功
                        Order o = new Order();
                        o.GetNotify(Main_Ordr_No2, Py_Trn_No2, Txnamt2,"异步通知");
                    }
                    else
                    {
                        CcbCore.LogResult("其它没收到成功通知:不操作:" + Ordr_Stcd2, logFile);
                    }

                    // This is reached for every valid signature, including statuses that take the
                    // no-action branch.
                    rtn = "{\"Svc_Rsp_St\":\"00\"}";
                }
                else
                {
                    CcbCore.LogResult("验签失败", logFile);
                }

            }
            else
            {
                CcbCore.LogResult("参数Sign_Inf--Ordr_Stcd--Main_Ordr_No--Py_Trn_No--Ordr_Amt--Txnamt字段不存在", logFile);
            }
        }
        else
        {
            CcbCore.LogResult("无通知参数", logFile);
        }

        // Every path except the missing-signature early return ends here.
        Response.Write(rtn);
    }
}
