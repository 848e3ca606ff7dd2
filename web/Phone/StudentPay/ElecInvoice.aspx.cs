/*
 * Builds the data for a student's electronic-invoice page. Page_Load first loads title text from
 * an XML UI config, then reads two invoice settings, then turns the "oi" query-string value into a
 * student record. Results are kept in protected string fields that the page markup can read, and
 * any lookup that finds nothing leaves its fields empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

public class Phone_StudentPay_ElecInvoice : System.Web.UI.Page
{
    protected string ElectronicQueryTitle = string.Empty;
    protected string StudentInfo = string.Empty;

    protected string strOpenID = string.Empty;
    protected string strFtablename = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;

    protected string strIsUseYonYonElecInvoice = string.Empty;
    protected string strIsUseBoSiElecInvoice = string.Empty;
 
    protected void Page_Load(object sender, EventArgs e)
    {      
        //获取页面UI信息
        GetPageUiData();

        strIsUseYonYonElecInvoice = ConfigHelper.GetValue("yy_IsUseElecInvoice");
        // A missing or whitespace-only setting becomes "1", so a blank value turns the option on.
        strIsUseYonYonElecInvoice = String.IsNullOrWhiteSpace(strIsUseYonYonElecInvoice) ? "1" : strIsUseYonYonElecInvoice;
        strIsUseBoSiElecInvoice = ConfigHelper.GetValue("bosi_IsUseElecInvoice");
        strIsUseBoSiElecInvoice = String.IsNullOrWhiteSpace(strIsUseBoSiElecInvoice) ? "1" : strIsUseBoSiElecInvoice;
        strOpenID = Request.QueryString["oi"];
        CCLog.Error("strOpenID:" + strOpenID);
        // The user_id found for this open ID is then used as the Ftablename key in the student
        // view query.
        strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);
        // Only the first matching row is read. With no rows, the student fields stay empty and a
        // message is logged.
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
            

    }

    /// <summary>
    /// 获取页面UI数据
    /// </summary>
    private void GetPageUiData()
    {
        // A failure while reading the UI config is logged and not rethrown, so the page still
        // loads with empty title and info text.
        try
        {
            //获取配置文件数据            
            string strUiConfigPath = Server.MapPath("~/XmlSet/UiConfig.xml");
            Model.UiPageModel uiData = DataAccess.UiPageData.GetPageUiData(strUiConfigPath);
            ElectronicQueryTitle = uiData.ElectronicQueryTitle;
            StudentInfo = uiData.StudentInfo;
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }
}
