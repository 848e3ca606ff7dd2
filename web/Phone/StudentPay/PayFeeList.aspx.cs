/*
 * Prepares the data for a phone fee-payment page, driven by the "oi" query-string value. On load
 * it first reads the title text from an XML settings file. It then resolves "oi" to a user id and,
 * depending on configuration, may redirect to a term list, a default page, an e-signature page or
 * a plan-fee page. If no redirect happens, it loads the student's details and copies
 * payment-channel and fee switches from configuration into protected string fields for the page to
 * use.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Xml.XPath;
using DataAccess;
using Model;
using Utility;

public class Phone_StudentPay_PayFeeList : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// 页面标题
    /// </summary>
    protected string PayTitle = string.Empty;
    protected string StudentInfo = string.Empty;
    protected string strZcID = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;
    /// <summary>
    /// Each channel switch starts as "0" and is replaced by its own configuration value in
    /// Page_Load. It stays "0" if "oi" is missing or an earlier step throws.
    /// </summary>
    protected string strCDBank = "0";
    protected string strWelraRexBank = "0";
    protected string strTongLian = "0";
    protected string strICBC = "0";
    protected string strGalleVio = "0";
    protected string strSCICBC = "0";
    protected string strPelmeNia = "0";
    protected string strTFIsProrateAccUse = "0";
    protected string strSBPay = "0";
    protected string strXZRcuBank = "0";
    protected string strGalleNixBank = "0";
    protected string strCcbBank = "0";
    protected string strSysType = "0";
    protected string strIsAllFee = "0";
    protected string strIsFastPay = "";

    /// <summary>
    /// 0,用户名密码;1、电子签名
    /// </summary>
    private int iEsType = 1;
    /// <summary>
    /// Set from IsSysPayType only when no "term" is given; an empty setting becomes "0", and only
    /// "1" triggers the redirect to the term list.
    /// </summary>
    protected string strSysPayType = "0";
    protected string strTerm = "";
    protected string strOpenID = string.Empty;
    protected string strIsUseQueryPlanFee = string.Empty;
    protected Phone_UC_PayType PayType;
    /// <summary>
    /// 费用名
    /// </summary>
    protected string strFeeName = string.Empty;
    /// <summary>
    /// 订单分享二维码地址
    /// </summary>
    protected string strQRcodeUrl = "";

    /// <summary>
    /// Typed accessors that cast the context's profile and application instance to their concrete
    /// types.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }

    /// <summary>
    /// Each Response.Redirect(string) here ends the request, so the later steps run only for a
    /// visitor who passed every earlier check.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        GetPageUiData();
        strOpenID = Request.QueryString["oi"];
        strTerm = Request.QueryString["term"];
        if (!string.IsNullOrWhiteSpace(strOpenID))
        {
           
            if (string.IsNullOrWhiteSpace(strTerm))
            {
                strSysPayType = ConfigHelper.GetValue("IsSysPayType");
                strSysPayType = string.IsNullOrWhiteSpace(strSysPayType) ? "0" : strSysPayType;
                string strUlr = ConfigHelper.GetValue("TermListUrl");
                // The term-list address carries the same "oi" value forward.
                strUlr = strUlr + "?oi=" + strOpenID;

                if (strSysPayType == "1")
                {
                    Response.Redirect(strUlr);
                }
            }
           
            try
            {
                strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
                // An empty lookup result means the "oi" value maps to no user, so the visitor is
                // sent to the phone default page.
                if (string.IsNullOrWhiteSpace(strZcID))
                {
                    Response.Redirect("/Phone/Default.aspx");
                }
                string studentId = Util.EncodeBase64("utf-8",strZcID);
                // The share address embeds the Base64 form of the user id as its "state"
                // parameter.
                strQRcodeUrl =  ConfigHelper.GetValue("DomainUrl") + "Phone/Default.aspx?state=" + studentId;
                string strIsUseESignature = ConfigHelper.GetValue("IsUseESignature");
                // A missing IsUseESignature setting becomes "1", which skips both signature
                // checks. "0" checks with iEsType and "2" checks without it. In both cases a
                // configured ESignatureUrl replaces the built address entirely, and that built
                // address returns to this page through the encoded raw URL.
                strIsUseESignature = string.IsNullOrWhiteSpace(strIsUseESignature) ? "1" : strIsUseESignature;
                if (strIsUseESignature == "0")
                {
                    if (!new DAL().IsEsignature(strZcID, iEsType))
                    {
                        string strESignatureUrl = ConfigHelper.GetValue("ESignatureUrl");
                        strESignatureUrl = string.IsNullOrWhiteSpace(strESignatureUrl) ? "../../Phone/Esignature/Index.aspx?u=" + HttpUtility.UrlEncode(Request.RawUrl) + "&oi=" + strOpenID : strESignatureUrl;
                        Response.Redirect(strESignatureUrl);
                    }
                }
                else if(strIsUseESignature == "2")
                {
                    if (!new DAL().IsEsignature(strZcID)) {
                    string strESList = ConfigHelper.GetValue("ESignatureUrl");
                    strESList = string.IsNullOrWhiteSpace(strESList) ? "../../Phone/Esignature/ESList.aspx?u=" + HttpUtility.UrlEncode(Request.RawUrl) + "&sId=" + strZcID : strESList;
                    Response.Redirect(strESList);
                    }
                }

                strIsUseQueryPlanFee = ConfigHelper.GetValue("IsUseQueryPlanFee");
                // A missing setting becomes "1", which skips the payable check. Only "0" asks
                // IsAddPayable, and an Item1 of 1 sends the visitor to the configured ProjectFee
                // page with "oi" attached.
                strIsUseQueryPlanFee = string.IsNullOrWhiteSpace(strIsUseQueryPlanFee) ? "1" : strIsUseQueryPlanFee;
                if (strIsUseQueryPlanFee == "0")
                {
                    Tuple<int,string> tuple = new DAL().IsAddPayable(strZcID);
                    if (tuple.Item1 == 1)
                    {
                         string strAddPlanFeePageUrl = ConfigHelper.GetValue("AddPlanFeePageUrl");
                         strAddPlanFeePageUrl = "../../Phone/ProjectFee/" + strAddPlanFeePageUrl + "?oi=" + strOpenID;
                         Response.Redirect(strAddPlanFeePageUrl);
                    }
                }

                CCLog.Error("进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);

                //获取学生信息
                DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
                // Only the first row is used. When there is no row, the name, card number, sex and
                // class fields stay empty and the page still continues.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
                    strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
                    strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
                    strClass = ds.Tables[0].Rows[0]["fcity"].ToString();
                }
                else
                {
                    CCLog.Error("未找到此信息");
                }
                //获取学生付过的全/非 全款缓存  对应配置
                strSysType = ConfigHelper.GetValue("SysType");
                strIsFastPay = new DAL().GetFastPayState(strZcID);
                // An empty state stays empty, and any state containing "1" becomes "非全款". Every
                // other value becomes "全款", so "0,1" maps to "非全款" and "0" to "全款".
                strIsFastPay = strIsFastPay == "" ? "" : strIsFastPay.Contains("1") ? "非全款" : "全款";
                CCLog.Error("PayFeeList---strIsFastPay:" + strIsFastPay);
                // A non-full-payment state forces strIsAllFee to "-1"; otherwise the IsAllFee
                // setting decides.
                if (!string.IsNullOrWhiteSpace(strIsFastPay) && strIsFastPay.Contains("非全款"))
                {
                    strIsAllFee = "-1";
                }
                else
                {
                    strIsAllFee = ConfigHelper.GetValue("IsAllFee");
                }
                 // Each channel flag and the fee name are read only after all redirects, so they
                 // are set only for a student who reaches this point.
                 strCDBank = ConfigHelper.GetValue("IsBankUse");
                 strWelraRexBank = ConfigHelper.GetValue("IsWelraRexBankUse");
                 strTongLian = ConfigHelper.GetValue("IsTongLianUse");
                 strICBC = ConfigHelper.GetValue("IsICBCUse");
                 strGalleVio = ConfigHelper.GetValue("IsGalleVioUse");
                 strSCICBC = ConfigHelper.GetValue("IsSCICBCUse");
                 strFeeName = ConfigHelper.GetValue("FeeNameSet");
                 strPelmeNia = ConfigHelper.GetValue("IsPelmeNiaUse");
                 strTFIsProrateAccUse = ConfigHelper.GetValue("tf_IsProrateAccUse");
                 strSBPay = ConfigHelper.GetValue("IsSBPayUse");
                 strXZRcuBank = ConfigHelper.GetValue("IsXZRcuBankUse");
                 strGalleNixBank = ConfigHelper.GetValue("IsGalleNixBankUse");
                 strCcbBank = ConfigHelper.GetValue("IsCcbBankUse");
                

            }
            catch (Exception ex)
            {
                // Any failure is only logged. Fields assigned before the failure keep their values
                // and the rest keep their defaults.
                CCLog.Error(ex.Message);

            }
        }
        else
        {
            // Without "oi", nothing is looked up and the page renders with default values.
            CCLog.Error("strOpenID:"+strOpenID);
        }
    }

    /// <summary>
    /// 获取UI配置的文字
    /// </summary>
    private void GetPageUiData()
    {
        try
        {

            // The XML path is resolved under the site root. If reading it fails, PayTitle and
            // StudentInfo stay empty and the load still continues.
            string strFile = Server.MapPath("~/XmlSet/UiConfig.xml");
            UiPageModel uiModel = UiPageData.GetPageUiData(strFile);
            PayTitle = uiModel.PayTitle;
            StudentInfo = uiModel.StudentInfo;
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }
}
