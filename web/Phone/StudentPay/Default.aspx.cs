/*
 * Prepares the student home page: it fills five UI labels from an XML file, reads five feature
 * settings, and identifies the student from the open id in the query string. The open id leads to
 * a user_id in w_user, and that user_id leads to the student name. Page_Load calls GetPageUiData
 * first, so a failure there only leaves labels empty and the rest of the load still runs. The
 * results stay in protected string fields.
 */
using System;
using Model;
using System.Data;
using System.Data.SqlClient;
using PubUnit;
using DataAccess;
using Utility;
/**
 *  
 *  作用：学生端主页 UI自定义
 * */
public partial class Phone_StudentPay_Default : System.Web.UI.Page
{
    /// <summary>
    /// These labels start empty and stay empty if GetPageUiData throws before assigning them.
    /// </summary>
    protected string StuHomeTitle = string.Empty;       //学生端
    protected string PayQuery = string.Empty;            //缴费查询
    protected string Pay = string.Empty;                 //缴费
    protected string ReceiptBill = string.Empty;         //领取票据
    protected string ElectronicQuery = string.Empty;     //电子查询

    protected string strStudentName = string.Empty;      //显示学生名字
    protected string strOpenID = string.Empty;
    protected string strIsUseBill = string.Empty;        //是否领取票据
    protected string IsUseElecInvoice = string.Empty;    //是否领取电子票据
    protected string strQueryBindState = string.Empty;

    protected string strIsPayFee = string.Empty;             //移动支付缴费
    protected string strIsQueryFee = string.Empty;           //移动支付查询
    protected string strIsUseQueryPlanFee = string.Empty;     //移动支付查询是否按照收费计划的方式

    protected void Page_Load(object sender, EventArgs e)
    {
        GetPageUiData();
        //领取票据
        strIsUseBill = ConfigHelper.GetValue("IsUseBill");
        // A missing or whitespace setting becomes "1", and any other value, such as "0", is kept
        // unchanged; the four settings below follow the same rule.
        strIsUseBill = string.IsNullOrWhiteSpace(strIsUseBill) ? "1" : strIsUseBill;
        //领取电子票据
        IsUseElecInvoice = ConfigHelper.GetValue("IsUseElecInvoice");
        IsUseElecInvoice = string.IsNullOrWhiteSpace(IsUseElecInvoice) ? "1" : IsUseElecInvoice;
        //支付
        strIsPayFee = ConfigHelper.GetValue("IsPayFee");
        strIsPayFee = string.IsNullOrWhiteSpace(strIsPayFee) ? "1" : strIsPayFee;

        //查询
        strIsQueryFee = ConfigHelper.GetValue("IsQueryFee");
        strIsQueryFee = string.IsNullOrWhiteSpace(strIsQueryFee) ? "1" : strIsQueryFee;

        //查询是否按照收费方案
        strIsUseQueryPlanFee = ConfigHelper.GetValue("IsUseQueryPlanFee");
        strIsUseQueryPlanFee = string.IsNullOrWhiteSpace(strIsUseQueryPlanFee) ? "1" : strIsUseQueryPlanFee;

        // The open id comes from the "oi" query parameter and is null when that parameter is
        // absent.
        strOpenID = Request.QueryString["oi"];
        CCLog.Error("进入学生首页strOpenID:" + strOpenID);

        //根据open_id获取user_id
        String strUserId = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
        //根据user_id 获取学生名字
        strStudentName = new DAL().GetFieldByWhere("MC", "TALVEBEX_CUST_STU", "Ftablename", strUserId);

        // The flag is "1" when this three-argument lookup returns true for the open id in
        // w_user_query, otherwise "0".
        if (new DAL().GetFieldByWhere("w_user_query", "open_id", strOpenID))
        {
            strQueryBindState = "1";
        }
        else
        {
            strQueryBindState = "0";
        }

    }

    /// <summary>
    /// 获取UI元素
    /// </summary>
    private void GetPageUiData()
    {
        // Any exception here is logged by its message only and swallowed, so labels assigned
        // before the failure keep their values.
        try
        {
            //缴费菜单-配置文件中获取
            string XmlPath = Server.MapPath("~/XmlSet/UiConfig.xml");
            UiPageModel UiPageModel = UiPageData.GetPageUiData(XmlPath);

            StuHomeTitle = UiPageModel.StuHomeTitle;
            PayQuery = UiPageModel.PayQuery;
            Pay = UiPageModel.Pay;
            ReceiptBill = UiPageModel.ReceiptBill;
            ElectronicQuery = UiPageModel.ElectronicQuery;
        }
        catch (System.Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }
}
