/*
 * Prepares the data for a mobile fee-query page. Page_Load first fills the label fields from an
 * XML UI config. It then picks a student key and term from the query string, or looks the key up
 * from the oi open id. Finally it decodes an optional back URL and loads the student's card
 * number, name, sex and class from a view into protected strings for the markup.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Model;
using PubUnit;
using DataAccess;

public partial class Phone_StudentPay_QueryPayFeeList : System.Web.UI.Page
{
    /// <summary>
    /// These label texts are set by GetPageUiData and stay empty if reading the XML fails.
    /// </summary>
    protected string StuHomeTitle = string.Empty;
    protected string PayQuery = string.Empty;
    protected string Pay = string.Empty;
    protected string ReceiptBill = string.Empty;
    protected string ElectronicQuery = string.Empty;
    protected string QueryPayTitle = string.Empty;
    protected string StuArrears = string.Empty;
    protected string HeadMasterQuery = string.Empty;
    protected string StudentInfo = string.Empty;
    protected string SchoolFee = string.Empty;
    protected string AgencyCharge = string.Empty;
    protected string StuList = string.Empty;
    protected string StuAdd = string.Empty;
    protected string MultipleChildMa = string.Empty;
    /// <summary>
    /// This is the key used to find the student row; it comes from zcid or from the user_id matched
    /// to the open id.
    /// </summary>
    protected string strFtablename = string.Empty;
    protected string strTerm = string.Empty;
    protected string strStudentName = String.Empty;
    protected string strSex = String.Empty;
    protected string strStID = String.Empty;
    protected string strClass = String.Empty;    
    protected string strOpenID = String.Empty;
    protected string strUrl = string.Empty;
    protected string strBackUrl = string.Empty;
    protected string IsUseOrderQuery = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        GetPageUiData();

        IsUseOrderQuery = ConfigHelper.GetValue("IsUseOrderQuery");
        // When the config value is missing or blank, it defaults to "1".
        IsUseOrderQuery = string.IsNullOrWhiteSpace(IsUseOrderQuery) ? "1" : IsUseOrderQuery;

        // The request's raw URL is Base64-encoded from its UTF-8 bytes so the page can carry it as
        // a plain string.
        strUrl = Util.EncodeBase64("utf-8", Request.RawUrl);

        strOpenID = Request.QueryString["oi"];

        CCLog.Error("strStudentName:" + strOpenID);

        // This branch needs both zcid and term to be non-blank; if only one is given, the open id
        // path is tried instead.
        if (!string.IsNullOrWhiteSpace(Request.QueryString["zcid"]) && !string.IsNullOrWhiteSpace(Request.QueryString["term"]))
        {
            //判断是否是个人中心进入
            strFtablename = Request.QueryString["zcid"];
            strTerm = Request.QueryString["term"];
        }
        else if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            //微信界面

            strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);

            // The open id path has no term in the query, so a fixed term value is used.
            strTerm = "全部";
        }

        if (!string.IsNullOrWhiteSpace(Request.QueryString["ul"]))
        {
            // ul is expected in the same UTF-8 Base64 form that strUrl is built in.
            strBackUrl = Util.DecodeBase64("utf-8", Request.QueryString["ul"]);
        }
        

        // Only the first matching row is read below; any further rows are ignored.
        DataSet dsStudent = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);
        if (dsStudent != null && dsStudent.Tables[0].Rows.Count > 0)
        {

            strStID = dsStudent.Tables[0].Rows[0]["FCARDNO"].ToString();
            strStudentName = dsStudent.Tables[0].Rows[0]["MC"].ToString();
            strSex = dsStudent.Tables[0].Rows[0]["fsex"].ToString();
            strClass = dsStudent.Tables[0].Rows[0]["fcity"].ToString();

        }
        else
        {
            // With no matching row, the student fields keep their empty defaults and only an error
            // is logged.
            CCLog.Error("未找到此信息");
        }
        
    }

    /// <summary>
    /// 获取UI页面XML文件
    /// </summary>
    private void GetPageUiData()
    {
        // Any failure reading the file is logged and swallowed, so the page still loads with empty
        // labels.
        try
        {
            // MapPath turns the app-relative path into a physical file path for the reader.
            string uiUrl = Server.MapPath("~/XmlSet/UiConfig.xml");
            Model.UiPageModel uiModel = DataAccess.UiPageData.GetPageUiData(uiUrl);
            StuHomeTitle = uiModel.StuHomeTitle;
            PayQuery = uiModel.PayQuery;
            Pay = uiModel.Pay;
            ReceiptBill = uiModel.ReceiptBill;
            ElectronicQuery = uiModel.ElectronicQuery;
            QueryPayTitle = uiModel.QueryPayTitle;
            StuArrears = uiModel.StuArrears;
            HeadMasterQuery = uiModel.HeadMasterQuery;
            StudentInfo = uiModel.StudentInfo;
            SchoolFee = uiModel.SchoolFee;
            AgencyCharge = uiModel.AgencyCharge;
            StuList = uiModel.StuList;
            StuAdd = uiModel.StuAdd;
            MultipleChildMa = uiModel.MultipleChildMa;
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }
}
