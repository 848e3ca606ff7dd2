/*
 * Creates a refund request for the user bound to oi from the posted fee ids and order numbers. It
 * logs the outcome and shows the message from AddRefundFee, then returns to Refund with the posted
 * par.
 */
using System;
using System.Data;
using System.Web;
using Utility;

/// <summary>
/// 退费申请：退费页勾选的费用明细生成退费单
/// </summary>
public class Phone_My_AddRefund : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];
        string strIsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
        // A blank IsSafeModeUse counts as "0", which turns the session check on.
        strIsSafeModeUse = !string.IsNullOrWhiteSpace(strIsSafeModeUse) ? strIsSafeModeUse : "0";
        if (strIsSafeModeUse == "0" && SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }

        string strBackUrl = "Refund.aspx?par=" + HttpUtility.UrlEncode(Request.Form["par"]);
        try
        {
            string strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            DataTable dt = new DAL().AddRefundFee(strZcID, Request.Form["fid"], Request.Form["orderId"], Request.Form["wxOrderId"]);
            // The first row's msg column is the outcome text for both the log and the alert. An
            // empty table throws here and falls into the catch.
            CCLog.Error("退费申请,注册号:" + strZcID + ",订单号:" + Request.Form["orderId"] + ",费用:" + Request.Form["fid"] + ",结果:" + dt.Rows[0]["msg"]);
            Tools.WriteAlertAndRedict(dt.Rows[0]["msg"].ToString(), strBackUrl, this);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
            Tools.WriteAlertAndRedict("退费申请失败！", strBackUrl, this);
        }
    }
}
