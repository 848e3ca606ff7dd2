/*
 * On each page load, reads the receipt-bill title and student-info text from an XML UI config and
 * a button CSS class from configuration. It then maps the "oi" query value to a user id through
 * w_user and fills the student fields from the first matching view row.
 */
using System;
using System.Web.SessionState;
using DataAccess;
using System.Data;
using System.Web;

public partial class Phone_StudentPay_ElectronicBill : System.Web.UI.Page, IRequiresSessionState
{
    protected string ReceiptBillTitle = string.Empty;
    protected string StudentInfo = string.Empty;
    /// <summary>
    /// Holds a CSS class name, which becomes "weui-btn_dis" when the IsGiveOutUse setting is blank.
    /// </summary>
    protected string IsDisTypeUse = string.Empty;
    protected string strOpenID = string.Empty;
    protected string strFtablename = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {

        // Runs first; if it fails, both text fields stay empty and loading continues.
        GetPageUiData();
        IsDisTypeUse = ConfigHelper.GetValue("IsGiveOutUse");
        if (string.IsNullOrWhiteSpace(IsDisTypeUse))
            IsDisTypeUse = "weui-btn_dis";//默认不可点击


        strOpenID = Request.QueryString["oi"];
        CCLog.Error("strStudentName:" + strOpenID);

        DAL dal = new DAL();
        // The user_id found for this open id is used as the Ftablename key of the student view
        // query.
        strFtablename = dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        DataSet ds = dal.GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);
        // Only the first row is read; with no rows all student fields stay empty strings.
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();//学号
            strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
            strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
            strClass = ds.Tables[0].Rows[0]["fcity"].ToString();
        }
        else
        {
            CCLog.Error("未找到此信息");
        }
    }

    private void GetPageUiData()
    {
        // Any exception, including a null model, is logged and swallowed so Page_Load goes on.
        try
        {
            string path = Server.MapPath("~/XmlSet/UiConfig.xml");
            Model.UiPageModel uimodel = DataAccess.UiPageData.GetPageUiData(path);
            ReceiptBillTitle = uimodel.ReceiptBillTitle;
            StudentInfo = uimodel.StudentInfo;
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }
}
