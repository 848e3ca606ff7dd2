/*
 * Saves the fee plan posted from an AddFee form for the user bound to oi. It then sends the user
 * on to PayFeeList, or back to the configured add-plan page when UpdatePayable returns 1.
 */
using System;
using System.Web;
using PubUnit;

/// <summary>
/// 保存收费计划（ProjectFee 各 AddFee 的表单），之后 PayFeeList 放行
/// </summary>
public class Phone_ProjectFee_SavePlan : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];
        if (ConfigHelper.GetValue("IsSafeModeUse") is "" or "0" && Utility.SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        string strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        if (string.IsNullOrWhiteSpace(strZcID))
        {
            Response.Redirect("/Phone/Default.aspx");
        }
        Tuple<int, string> tuple = new Tuple<int, string>(0, string.Empty);
        // When FFREEITEM9 is posted, Pub_UpdatePayable runs and its result is not read. The tuple
        // keeps 0, so that path always continues to PayFeeList.
        if (Request.Form["FFREEITEM9"] != null)
        {
            new DAL().Pub_UpdatePayable(strZcID, Request.Form["FFREEITEM9"]);
        }
        else
        {
            tuple = new DAL().UpdatePayable(strZcID, Request.Form["ORGNUM"], Request.Form["FFREEITEM11"], Request.Form["FFREEITEM21"], Request.Form["FFREEITEM31"], Request.Form["FFREEITEM10"]);
        }
        // Item1 of 1 shows Item2 as an alert and returns to the page named by AddPlanFeePageUrl;
        // any other value continues to payment.
        if (tuple.Item1 == 1)
        {
            Tools.WriteAlertAndRedict(tuple.Item2, "/Phone/ProjectFee/" + ConfigHelper.GetValue("AddPlanFeePageUrl") + "?oi=" + HttpUtility.UrlEncode(strOpenID), this);
            return;
        }
        Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + HttpUtility.UrlEncode(strOpenID));
    }
}
