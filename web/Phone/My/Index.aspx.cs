/*
 * Fills the data for a student's personal page on each load. It reads a set of feature switches
 * from configuration into protected string fields, which the page markup can reach. It then takes
 * an id from the "oi" query value and resolves it in two steps through the data layer: first to a
 * student id, then to that student's name and limit value.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DataAccess;
using Utility;
public partial class Phone_My_Index : System.Web.UI.Page
{
    /// <summary>
    /// Typed view of the request's profile; the cast throws if Context.Profile holds some other
    /// type.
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
    protected string strOpenID = string.Empty;
    protected string strStuId = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strStudentLimit = string.Empty;
    protected string strIsUseES = string.Empty;
    protected string strIsUseTzs = string.Empty;
    protected string strIsUseDhz = string.Empty;
    protected string strIsUseScore = string.Empty;
    protected string strIsUseGraduateCer = string.Empty;
    protected string strIsUseLeaveSys = string.Empty;
    protected string strIsUseShop = string.Empty;
    protected string strIsUseUpload = string.Empty;
    protected string IsUseOrderQuery = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {

        strIsUseES = ConfigHelper.GetValue("IsUseESignature");
        strIsUseTzs = ConfigHelper.GetValue("IsTzsUse");
        strIsUseDhz = ConfigHelper.GetValue("IsUseDhz");
        strIsUseScore = ConfigHelper.GetValue("IsUseScore");
        strIsUseGraduateCer = ConfigHelper.GetValue("IsUseGraduateCer");
        strIsUseLeaveSys = ConfigHelper.GetValue("IsUseLeaveSys");
        strIsUseShop = ConfigHelper.GetValue("IsUseShop");
        strIsUseUpload = ConfigHelper.GetValue("IsUseUpload");
        IsUseOrderQuery = ConfigHelper.GetValue("IsUseOrderQuery");

        // Only the order-query switch has a default: a missing or blank setting becomes "1", while
        // every other switch keeps the value as read.
        IsUseOrderQuery = string.IsNullOrWhiteSpace(IsUseOrderQuery) ? "1" : IsUseOrderQuery;

        strOpenID = Request.QueryString["oi"];

        // Turns a missing or blank "oi" value into an empty string, so the lookup below never gets
        // a null key.
        strOpenID = string.IsNullOrWhiteSpace(strOpenID) ? "" : strOpenID;

        // The student id found here is the key for both lookups that follow, so they must run
        // after this one.
        strStuId = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);

        strStudentName = new DAL().GetFieldByWhere("MC", "TALVEBEX_CUST_STU", "Ftablename", strStuId);

        // Reads another column from the same table with the same key as the name lookup; the key
        // column's name differs there only in case.
        strStudentLimit = new DAL().GetFieldByWhere("FAREABANK", "TALVEBEX_CUST_STU", "FTABLENAME", strStuId);
    }
}
