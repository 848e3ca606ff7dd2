/*
 * Loads the values a mobile payment-list page shows through its protected string fields: UI
 * captions from an XML file, config switches, and one student's card number, name, sex and class.
 * Page_Load fills the captions first and then reads the settings. It then picks the student key,
 * either from the "zcid" query value (checked against the session user) or from the user_id bound
 * to the "oi" open id. Last, it queries the student view with that key.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DataAccess;
using PubUnit;
using System.Data;
using Utility;

public partial class Phone_My_MyPayList : System.Web.UI.Page
{
    protected string QueryPayTitle = string.Empty;
    protected string StudentInfo = string.Empty;
    protected string strOpenID = string.Empty;
    protected string strFtablename = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;
    protected string strIsUseOrderQuery = string.Empty;
    protected string strOrderKey = string.Empty;
    protected string strIsRefundUse = string.Empty;
    protected string strStuAndHeadMaster = string.Empty;
    
    protected string strUrl = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        GetPageUiData();

        strIsRefundUse = ConfigHelper.GetValue("IsRefundUse");
        // When the IsRefundUse setting is blank, the field falls back to the literal
        // "weui-btn_dis"; otherwise the configured text is used as is.
        strIsRefundUse = string.IsNullOrWhiteSpace(strIsRefundUse)?"weui-btn_dis":strIsRefundUse;
        strIsUseOrderQuery = ConfigHelper.GetValue("IsUseOrderQuery");
        strIsUseOrderQuery = string.IsNullOrWhiteSpace(strIsUseOrderQuery) ? "1" : strIsUseOrderQuery;
        // The order query key is handed to the page Base64-encoded with UTF-8, not as the raw
        // setting.
        strOrderKey=Util.EncodeBase64("utf-8",ConfigHelper.GetValue("OrderQueryKey"));
        strOpenID = Request.QueryString["oi"];
        CCLog.Error("strOpenID:"+strOpenID);
        if (!string.IsNullOrWhiteSpace(Request.QueryString["ul"]))
        {
            // The "ul" parameter arrives Base64-encoded and is decoded with UTF-8 before it is
            // stored.
            strUrl = Util.DecodeBase64("utf-8", Request.QueryString["ul"]);
        }
        if (!string.IsNullOrWhiteSpace(Request.QueryString["zcid"]))
        {
            strFtablename = Request.QueryString["zcid"];
            //安全模式：注册号须为当前登录用户绑定的学生（班主任除外）
            string strIsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
            strIsSafeModeUse = !string.IsNullOrWhiteSpace(strIsSafeModeUse) ? strIsSafeModeUse : "0";
            string strSessionOpenID = SessionUtil.GetCurrentUser();
            // Redirects only when all three hold: the setting equals "0" (also its default when
            // blank), IsUsers is false for this key and session user, and that user's user_type in
            // w_user is not "2".
            if (strIsSafeModeUse == "0" && !new DAL().IsUsers(strFtablename, strSessionOpenID) && new DAL().GetFieldByWhere("user_type", "w_user", "open_id", strSessionOpenID) != "2")
            {
                Response.Redirect("/phone/default.aspx");
            }
        }
        else if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            // Without "zcid", the key is the user_id bound to the "oi" open id; with neither, the
            // key stays empty.
            strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        }
        strStuAndHeadMaster = Request.QueryString["sh"];
        CCLog.Error("strStuAndHeadMaster:" + strStuAndHeadMaster);           
        DataSet dspanduan = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);

        // Only the first row is read; if there is none, the student fields stay empty and only a
        // log entry is written.
        if (dspanduan != null && dspanduan.Tables[0].Rows.Count > 0)
        {
            strStID = dspanduan.Tables[0].Rows[0]["FCARDNO"].ToString();
            strStudentName = dspanduan.Tables[0].Rows[0]["MC"].ToString();
            strSex = dspanduan.Tables[0].Rows[0]["fsex"].ToString();
            strClass = dspanduan.Tables[0].Rows[0]["fcity"].ToString();
        }
        else
        {
            CCLog.Error("未找到此信息");
        }
    }

    /// <summary>
    /// 获取页面Ui文本
    /// </summary>
    private void GetPageUiData()
    {
        // Errors while loading the XML are logged and swallowed so the page still loads; captions
        // not yet assigned stay empty.
        try
        {
            string strFilePath = Server.MapPath("~/XmlSet/UiConfig.xml");
            Model.UiPageModel page = UiPageData.GetPageUiData(strFilePath);
            QueryPayTitle = page.QueryPayTitle;
            StudentInfo = page.StudentInfo;
        }
        catch (Exception error)
        {
            CCLog.Error(error.Message);
        }
    }
   
}
