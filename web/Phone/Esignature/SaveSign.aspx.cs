/*
 * Saves an uploaded signature image as a PNG under /Upload/Img, named by signature type and
 * student id, and records it once per student and type. The student comes from sId (ESList) or
 * from the user bound to oi (Index).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using PubUnit;

/// <summary>
/// 电子签名：保存签名图片（Index 的学生签名，ESList 的 2、3 两类签名），签好后回到来时的页面 u
/// </summary>
public class Phone_Esignature_SaveSign : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //Index 带 oi，ESList 带 sId
        string strOpenID = Request.QueryString["oi"];
        string strStuId = Request.QueryString["sId"];
        // A request carrying sId skips the session check; without sId, the safe-mode rule applies
        // to oi.
        if (strStuId == null && ConfigHelper.GetValue("IsSafeModeUse") is "" or "0" && Utility.SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        string strSignUrl = (strStuId == null ? "Index.aspx" : "ESList.aspx") + Request.Url.Query;
        HttpPostedFile file = Request.Files["pic"];
        if (file == null || file.ContentLength == 0)
        {
            Tools.WriteAlertAndRedict("请选择签名图片", strSignUrl, this);
            return;
        }
        try
        {
            DAL dal = new DAL();
            strStuId = strStuId ?? dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            int iEsType = Convert.ToInt32(Request.Form["esType"]);
            //合同签名处盖的图片（ESGH3）
            string strPath = "/Upload/Img/" + iEsType + "-" + strStuId + ".png";
            // Image.FromStream throws on data that is not an image, which ends in the catch below.
            using (Image img = Image.FromStream(file.InputStream))
            {
                img.Save(Server.MapPath("~" + strPath), ImageFormat.Png);
            }
            //重签只换图片，每类签名记一条
            if (!dal.IsEsignature(strStuId, iEsType))
            {
                dal.SaveEsignature(strStuId, iEsType, strPath, DateTime.Now);
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
            Tools.WriteAlertAndRedict("签名失败，请返回重试", strSignUrl, this);
            return;
        }
        // On success the user goes to the page given in query parameter u, not back to the signing
        // page.
        Tools.WriteAlertAndRedict("签名成功", Request.QueryString["u"], this);
    }
}
