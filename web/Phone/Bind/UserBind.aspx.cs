/*
 * Sets up a phone page that binds a WeChat openID to a user account. Page_Load first fills the
 * card and mobile labels from an XML file, then reads config flags, using "1" when a flag is
 * blank. If the query string carries an openID that already exists in w_user, it redirects to a
 * page chosen by user type. If the openID is not found, it marks the page unbound. Without an
 * openID, it redirects according to the SysType setting. The protected fields are left for the
 * page markup to read.
 */
using System;
using Model;
using Utility;

using DataAccess;

/// <summary>
/// 绑定学生证或者身份证
/// </summary>
public class Phone_Bind_UserBind : System.Web.UI.Page
{
    /// <summary>
    /// These keep their empty defaults if GetPageUiData fails.
    /// </summary>
    protected string CardId = string.Empty;
    protected string Mobile = string.Empty;
    protected string strIsUseQueryPlanFee = string.Empty;
    protected string strAddPlanFeePageUrl = string.Empty;
    protected string strOpenID = string.Empty;
    /// <summary>
    /// This is "1" once the openID is found in w_user and "0" when it is not.
    /// </summary>
    protected string MobileBindState = "0";
    protected string strIsVaildCode = "0";
    private string strRecharge = "0";
    protected string strIsUseUserAgreement = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        // This runs before any redirect logic, so the labels are set whenever the page renders.
        GetPageUiData();
        //是否启用用户关于,条款
        this.strIsUseUserAgreement = ConfigHelper.GetValue("IsUseUserAgreement");
        this.strIsUseUserAgreement = string.IsNullOrWhiteSpace(this.strIsUseUserAgreement) ? "1" : this.strIsUseUserAgreement;

        this.strIsUseQueryPlanFee = ConfigHelper.GetValue("IsUseQueryPlanFee");
        this.strIsUseQueryPlanFee = string.IsNullOrWhiteSpace(this.strIsUseQueryPlanFee) ? "1" : this.strIsUseQueryPlanFee;

        //补充应收页面Url
        this.strAddPlanFeePageUrl = ConfigHelper.GetValue("AddPlanFeePageUrl");
        this.strAddPlanFeePageUrl = string.IsNullOrWhiteSpace(this.strAddPlanFeePageUrl) ? "1" : this.strAddPlanFeePageUrl;

        //是否启用验证码模块
        this.strIsVaildCode = ConfigHelper.GetValue("IsVaildCode");

        //在Page_Load方法中，从微信端传过来的openID
        this.strOpenID = Request.QueryString["opID"];
        //判断是否是充值页面的跳转
        this.strRecharge = Request.QueryString["p"];

        //根据openID查询，是否已经绑定用户
        if (!string.IsNullOrWhiteSpace(this.strOpenID))
        {
            DAL dal = new DAL();
            //此openID已经绑定，做出判断
            if (dal.GetFieldByWhere("w_user", "open_id", this.strOpenID))
            {
                MobileBindState = "1";
                // A "0" prefix turns an empty result into 0, which falls to the default case. For
                // example, "3" becomes "03", which is 3.
                int iUserType = Convert.ToInt32("0" + dal.GetFieldByWhere("user_type", "w_user", "open_id", this.strOpenID));

                switch (iUserType)
                {
                    case 1:
                        // The "p" query value of "1" sends a student to the recharge page instead
                        // of the payment page.
                        if (this.strRecharge == "1")
                        {
                            // Response.Redirect with one argument ends the response, so the
                            // following break is not reached.
                            Response.Redirect("../../Phone/Recharge/AddMoney.aspx?oi=" + this.strOpenID);
                        }
                        else
                        {
                            Response.Redirect("../../Phone/StudentPay/Default.aspx?oi=" + this.strOpenID);
                        }
                        break;
                    case 2:
                        Response.Redirect("../../Phone/HeadMasterQuery/Default.aspx?oi=" + this.strOpenID);
                        break;
                    case 3:
                        Response.Redirect("../../Phone/FinanceCount/Default.aspx?oi=" + this.strOpenID);
                        break;

                    case 4:

                        Response.Redirect("../../Phone/FinanceCount/Index.aspx?oi=" + this.strOpenID);
                        break;
                    case 5:
                        Response.Redirect("../../Phone/Leader/Default.aspx?oi=" + this.strOpenID);
                        break;
                    // An unrecognised type causes no redirect, so the page renders with
                    // MobileBindState "1".
                    default:

                        break;
                }
            }
            else
            {
                MobileBindState = "0";
            }
        }
        else
        {
            //SysType 为 1时自用系统 2为A9对接微信端  3为D9端对接
            string sysType = ConfigHelper.GetValue("SysType");

            // Values other than "1", "2" or "3" only log an error, and the page still renders.
            if (sysType == "1")//自用系统
            {
                //跳转到电费缴费界面
                string returnUrl = Request.Url.Scheme+"://"+Request.Url.Host+this.ResolveUrl("~/Phone/Default.aspx");
                Response.Redirect(returnUrl);
            }
            else if (sysType == "2")
            {
               // The target is the DomainUrl value joined directly to the callback path, with no
               // separator added.
               Response.Redirect(ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("a_callBackUrl"));
            }
            else if (sysType == "3")
            {
                Response.Redirect(ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("d_callBackUrl"));
            }
            else
            {
                CCLog.Error("没有设置系统类型!");
            }

        }
    }

    /// <summary>
    /// 获取数据
    /// </summary>
    private void GetPageUiData()
    {
        // Any failure while reading the XML is logged, and the page continues to load.
        try
        {
            string xmlName = Server.MapPath("~/XmlSet/UiConfig.xml");
            UiPageModel uiModel = UiPageData.GetPageUiData(xmlName);
            this.CardId = uiModel.CardId;
            this.Mobile = uiModel.Mobile;
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }

}
