/*
 * Handles an asynchronous payment notification posted to this page, verifies its signature and
 * replies with a small JSON status body. Page_Load first collects the form fields, but a non-blank
 * request body, parsed as a JSON object, replaces them. The notification must carry six named
 * fields, and the signature over the remaining fields is then checked with the configured public
 * key. Only a verified notice whose order status contains "2" is handed on to the order API.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

public class DORRIVIO_Ccb_cardNotify : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    /// <summary>
    /// form1 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    
    /// <summary>
    /// Profile property.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    /// ApplicationInstance property.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance {
        get {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }


    protected void Page_Load(object sender, EventArgs e)
    {
        // Default reply, written back unchanged on every path except a verified signature.
        string strJsonResult = "{\"Svc_Rsp_St\":\"01\"}";
        string resultDesc = string.Empty;
        //异步通知信息
        Dictionary<string, object> rsp = new Dictionary<string, object>();


        // Each form field becomes a string entry keyed by its field name.
        for (int i = 0; i < Request.Form.Count; i++)
        {
            rsp.Add(Request.Form.Keys[i], Request.Form[i].ToString());

        }
        string strTest = "";
        // Flattens the pairs into one string, only for the log written next.
        foreach (var keyValuePair in rsp)//获取key-value键值对
        {
            strTest = strTest + keyValuePair.Key + ":" + keyValuePair.Value + "---" + ",";
        }
        CcbBank.CcbCore.LogResult("1异步回调strTest:" + strTest, resultDesc);

        #region 异步

        Stream instream = Request.InputStream;
        int i2 = 0;
        byte[] buffer = new byte[1024];
        StringBuilder sb = new StringBuilder();
        // Reads the body in 1024-byte chunks until Read returns 0, decoding each chunk as UTF-8.
        while ((i2 = instream.Read(buffer, 0, 1024)) > 0)
        {
            sb.Append(Encoding.UTF8.GetString(buffer, 0, i2));
        }
        instream.Flush();

        String strResult = sb.ToString();
        CcbBank.CcbCore.LogResult("异步通知返回报文 : " + strResult, resultDesc);
        if (!string.IsNullOrWhiteSpace(strResult))
        {
            // A JSON body replaces the form-field dictionary completely rather than merging with
            // it.
            rsp = (Dictionary<string, object>)JsonConvert.DeserializeObject(strResult, typeof(Dictionary<string, object>));//POST转字典
        }
        #endregion

        if (Request.RequestType == "POST")
        {
            StreamReader sr = new StreamReader(Request.InputStream);
            String strJsonData = sr.ReadToEnd();
            CcbBank.CcbCore.LogResult("3异步回调strJsonData:" + strJsonData, resultDesc);
        }


        // An empty dictionary means neither form fields nor a JSON body were found.
        if (rsp.Count > 0)
        {
            if (rsp.ContainsKey("Sign_Inf") == false)
            {
                CcbBank.CcbCore.LogResult("没有签名", resultDesc);
                Response.Write(strJsonResult);
                return;
            }

            // The fields start as empty strings so the Convert calls below have defined inputs.
            object Sign_Inf = string.Empty, Ordr_Stcd = string.Empty, Main_Ordr_No = string.Empty, Py_Trn_No = string.Empty, Ordr_Amt = string.Empty, Txnamt = string.Empty;
            // All six keys are required; if any is missing the default reply is sent.
            if (rsp.ContainsKey("Sign_Inf") && rsp.ContainsKey("Ordr_Stcd") && rsp.ContainsKey("Main_Ordr_No") && rsp.ContainsKey("Py_Trn_No") && rsp.ContainsKey("Ordr_Amt") && rsp.ContainsKey("Txnamt"))
            {
                rsp.TryGetValue("Sign_Inf", out Sign_Inf);
                rsp.TryGetValue("Ordr_Stcd", out Ordr_Stcd);
                rsp.TryGetValue("Main_Ordr_No", out Main_Ordr_No);
                rsp.TryGetValue("Py_Trn_No", out Py_Trn_No);
                rsp.TryGetValue("Ordr_Amt", out Ordr_Amt);
                rsp.TryGetValue("Txnamt", out Txnamt);

                //验签
                // 对通知报文重新签名前去除报文里的签名Sign_Inf(签名中不应该包含签名本身)
                rsp.Remove("Sign_Inf");

                string strSign_Inf = Convert.ToString(Sign_Inf);
                // The plain string is built after Sign_Inf is removed, so the signed text covers
                // every other field, including any field not read here.
                string strPlainStr = CcbBank.CcbUtil.BuildParamStr(rsp);
                CcbBank.CcbCore.LogResult("异步通知验签字符串:" + strPlainStr, resultDesc);

                //对返回结果验证签名，拼接异步返回报文公钥
                bool isValid = CcbBank.CcbUtil.verifySHA256(strPlainStr, strSign_Inf, CcbBank.CcbCore.GetValue("ccb_pub_key"), "UTF-8");
                CcbBank.CcbCore.LogResult("异步通知验签isValid:" + isValid, resultDesc);
                if (isValid)
                {
                    string strOrdr_Stcd = Convert.ToString(Ordr_Stcd);
                    string strMain_Ordr_No = Convert.ToString(Main_Ordr_No);
                    string strPy_Trn_No = Convert.ToString(Py_Trn_No);
                    // The result is discarded, but a non-numeric Ordr_Amt still throws
                    // FormatException here, before the order call.
                    Convert.ToDecimal(Ordr_Amt);
                    decimal dTxnamt = Convert.ToDecimal(Txnamt);
                    // This is a substring test: a status of "2" matches, and so does "12", while
                    // "1" or "3" falls to the log-only branch.
                    if (strOrdr_Stcd.Contains("2"))//2成功
                    {
                        //调用内部方法
                        OrderApi.Order o = new OrderApi.Order();
                        // Passes the main order number, the payment transaction number and Txnamt,
                        // not Ordr_Amt, as the settled amount.
                        o.GetNotify(strMain_Ordr_No, strPy_Trn_No, dTxnamt, "异步通知");
                    }
                    else
                    {
                        CcbBank.CcbCore.LogResult("其它没收到成功通知:不操作:" + strOrdr_Stcd, resultDesc);
                    }
                    // Set after any valid signature, so a verified notice with a non-success
                    // status also gets the "00" reply.
                    strJsonResult = "{\"Svc_Rsp_St\":\"00\"}";
                }
                else
                {
                    //中止处理
                    CcbBank.CcbCore.LogResult("验签失败", resultDesc);
                }
            }
            else
            {
                CcbBank.CcbCore.LogResult("参数Sign_Inf--Ordr_Stcd--Main_Ordr_No--Py_Trn_No--Ordr_Amt--Txnamt字段不存在", resultDesc);
            }
           
        }
        else
        {
            CcbBank.CcbCore.LogResult("无通知参数", resultDesc);
        }

        // Sent on every path that reaches the end. Only the missing-signature branch returns
        // early, after writing the same default reply.
        Response.Write(strJsonResult);


    }
}
