/*
 * Prepares a mobile page showing a student's payment details. It loads UI title text from an XML
 * config, then resolves a student register number, either from the "zcid" query value after an
 * access check against the session user or from the user bound to the "oi" open ID. When both that
 * number and an "orId" order ID are present, it fills the card number, name, sex and class fields
 * from a view.
 */
using System;

public class Phone_My_MyPayInfo : System.Web.UI.Page,
   System.Web.SessionState.IRequiresSessionState {
 protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; } }
 protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)this.Context.ApplicationInstance; } }

protected string QueryPayTitle = string.Empty;
        protected string StudentInfo = string.Empty;
    protected string strOpenID = string.Empty;
    protected string strFtablename = string.Empty;
    protected string strOrderId = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        //获取页面动态文字
        GetPageUiData();
        strOpenID = Request.QueryString["oi"];
        CCLog.Error("MY--strOpenID:" + strOpenID);

        if (!string.IsNullOrWhiteSpace(Request.QueryString["zcid"]))
        {
            strFtablename = Request.QueryString["zcid"];
            //安全模式：注册号须为当前登录用户绑定的学生（班主任除外）
            string strIsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
            // A missing or blank setting counts as "0", which is the value that enables the access
            // check below.
            strIsSafeModeUse = !string.IsNullOrWhiteSpace(strIsSafeModeUse) ? strIsSafeModeUse : "0";
            string strSessionOpenID = Utility.SessionUtil.GetCurrentUser();
            // With the setting at "0", the request is sent to the phone home page unless the
            // session user is linked to this register number or has user_type "2".
            if (strIsSafeModeUse == "0" && !new DAL().IsUsers(strFtablename, strSessionOpenID) && new DAL().GetFieldByWhere("user_type", "w_user", "open_id", strSessionOpenID) != "2")
            {
                Response.Redirect("/phone/default.aspx");
            }
        }
        else if (!string.IsNullOrWhiteSpace(strOpenID))
        {
            // Without "zcid", the register number is the user_id stored for the given open ID.
            strFtablename = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        }

        strOrderId = Request.QueryString["orId"];

        CCLog.Error("MY--strOrderId:" + strOrderId);
       
        // Student data is looked up only when both a register number and an order ID are known;
        // otherwise every student field keeps its empty default.
        if (!string.IsNullOrWhiteSpace(strFtablename) && !string.IsNullOrWhiteSpace(strOrderId))
        {
            System.Data.DataSet ds = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strFtablename);
            // Only the first matching row is read, even if the view returns several for this
            // register number.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
                strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
                strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
                strClass = ds.Tables[0].Rows[0]["fcity"].ToString();
                return;
            }
            else
            {
                // A missing student is only logged, so the page still renders with empty student
                // fields.
                CCLog.Error("未找到此信息");
            }
        }
    }

    /// <summary>
    /// 获取界面动态数据
    /// </summary>
    private void GetPageUiData()
    {
        // Any failure while reading the config is only logged, so the two title fields keep their
        // empty defaults and page loading continues.
        try
        {
            string uiConfigPath = Server.MapPath("~/XmlSet/UiConfig.xml");
            Model.UiPageModel upm = DataAccess.UiPageData.GetPageUiData(uiConfigPath);
            QueryPayTitle = upm.QueryPayTitle;
            StudentInfo = upm.StudentInfo;
        }
        catch (Exception er)
        {
            CCLog.Error(er.Message);
        }
    }
}
