/*
 * Loads a refund page: reads two UI titles from an XML config, then decodes the Base64 "par" query
 * value into a JSON string dictionary carrying an open id, registration id and two order ids. If
 * either order id is blank it logs and stops, leaving the student fields empty. A non-blank open
 * id replaces the passed registration id through a user-table lookup, and with no registration id
 * the visitor is redirected. The first matching row of a student view fills the protected fields
 * the markup renders.
 */
using System;
using System.Web.UI;
using Newtonsoft.Json;
using Utility;
using System.Collections.Generic;

public partial class Phone_My_Refund : Page
{
    protected string QueryPayTitle = string.Empty;
    protected string StudentInfo = string.Empty;

    protected string strZcID = string.Empty;
    protected string strStudentName = string.Empty;
    protected string strSex = string.Empty;
    protected string strStID = string.Empty;
    protected string strClass = string.Empty;
    protected string strOpenID = string.Empty;
    //订单id,用于退款查询
    protected string strOrderId = string.Empty;
    //微信订单id,用于退款
    protected string strWxOrderId = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        //界面相应信息
        GetPageUiData();

        //解密获取传递过来的值
        string oUrl = Request.QueryString["par"];
        string strPar = Util.DecodeBase64("utf-8", oUrl);

        //解析参数
        Dictionary<string, string> oDicPar = (Dictionary<string, string>)JsonConvert.DeserializeObject(strPar, typeof(Dictionary<string, string>));
        // Each of these four keys must be present; a missing one makes the indexer throw
        // KeyNotFoundException, and this runs outside the try block.
        strOpenID = oDicPar["oi"];
        strZcID = oDicPar["zcId"];
        strOrderId = oDicPar["orderId"];
        strWxOrderId = oDicPar["wxOrderId"];

        //如果订单号为空
        if (string.IsNullOrWhiteSpace(strOrderId))
        {
            CCLog.Error("退费strOrderId不能空");
            return;
        }

        //如果微信订单号为空
        if (string.IsNullOrWhiteSpace(strWxOrderId))
        {
            CCLog.Error("退费strWxOrderId不能空");
            return;
        }
 
        //退费获取微信信息
        try
        {
            //通过openid查询注册号
            if (!string.IsNullOrWhiteSpace(strOpenID))
            {
                // When an open id is given, the looked-up user_id overwrites the zcId passed in
                // the query.
                strZcID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            }

            //传递过来的参数
            if (string.IsNullOrWhiteSpace(strZcID))
            {
                Response.Redirect("/Phone/Default.aspx");
            }

            CCLog.Error("退费进入微信支付页面：学生微信strOpenID:" + strOpenID + ",注册号:strZcID:" + strZcID);
            System.Data.DataSet DS = new DAL().GetFieldByWhereDs("FCARDNO,MC,fsex,fcity", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strZcID);
            // Only the first row is read when several match; with no rows the student fields keep
            // their empty defaults.
            if (DS != null && DS.Tables[0].Rows.Count > 0 )
            {
                strStID = DS.Tables[0].Rows[0]["FCARDNO"].ToString();
                strStudentName = DS.Tables[0].Rows[0]["MC"].ToString();
                strSex = DS.Tables[0].Rows[0]["fsex"].ToString();
                strClass = DS.Tables[0].Rows[0]["fcity"].ToString();
            }
            else
            {
                CCLog.Error("退费未找到学生信息");
            }
        
        }
        catch(Exception err)
        {
            CCLog.Error(err.Message);
        }
    }

    /// <summary>
    /// 获取相应界面信息
    /// </summary>
    private void GetPageUiData()
    {
        try
        {
            //UI页面初始化xml文件地址
            string strUiXmlFileUrl = Server.MapPath("~/XmlSet/UiConfig.xml");
            // A failure here is logged and both titles stay empty, so the rest of Page_Load still
            // runs.
            Model.UiPageModel oModel = DataAccess.UiPageData.GetPageUiData(strUiXmlFileUrl);

            QueryPayTitle = oModel.QueryPayTitle;
            StudentInfo = oModel.StudentInfo;
        }
        catch (Exception err)
        {
            CCLog.Error(err.Message); 
        }
 
    }
}
