/*
 * Builds a reporting date range and looks up a mobile value and staff name for the caller
 * identified by the "oi" query value. The start date comes from the "Finance_BegTime" config or
 * defaults to January 1 of this year, and the end date is today.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Utility;
using DataAccess;
using PubUnit;

public partial class Phone_FinanceCount_Default : System.Web.UI.Page
{
    protected string strSTUFF_NAME = string.Empty;
    protected string strMobile = string.Empty;
    protected string strBegTime = string.Empty;
    protected string strEndTime = string.Empty;

    /// <summary>
    /// Page_Load
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        strBegTime = new DateTime(DateTime.Now.Year, 1, 1).ToString("yyyy-MM-dd");
        string strBegTimeIn = ConfigHelper.GetValue("Finance_BegTime");
        // A non-blank config value replaces the January 1 default as it stands, without checking
        // that it parses as a date.
        strBegTime = string.IsNullOrWhiteSpace(strBegTimeIn) ? strBegTime : strBegTimeIn;
        strEndTime = DateTime.Now.ToString("yyyy-MM-dd");
        string strOpenID = Request.QueryString["oi"];
        CCLog.Error("strStudentName:" + strOpenID);
        strMobile = new DAL().GetFieldByWhere("user_id", "w_user","open_id", strOpenID);
        // This uses the value found just above, so these two lookups must stay in this order.
        strSTUFF_NAME = new DAL().GetFieldByWhere("STUFF_NAME", "PRP_STUFF_INFO", "FTYPE='新建' and AUTOID", strMobile);
    }
}
