/*
 * Saves a student's uploaded picture as a PNG under /Upload/Img and records it under type 0. An
 * upload is refused once the student already has PicLimitNum pictures of that type.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using PubUnit;

/// <summary>
/// 资料上传：保存学生上传的图片（StuUpLoad 的表单）
/// </summary>
public class Phone_My_SaveUpLoad : System.Web.UI.Page
{
    //图片类型：资料图片不算电子签名（签名为 1、2、3）
    private const int iEsType = 0;

    protected void Page_Load(object sender, EventArgs e)
    {
        string strOpenID = Request.QueryString["oi"];
        if (ConfigHelper.GetValue("IsSafeModeUse") is "" or "0" && Utility.SessionUtil.GetCurrentUser() != strOpenID)
        {
            Response.Redirect("/phone/default.aspx");
        }
        string strUpLoadUrl = "StuUpLoad.aspx" + Request.Url.Query;
        HttpPostedFile file = Request.Files["pic"];
        if (file == null || file.ContentLength == 0)
        {
            Tools.WriteAlertAndRedict("请选择图片", strUpLoadUrl, this);
            return;
        }
        try
        {
            DAL dal = new DAL();
            string strStuId = dal.GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);
            // An empty PicLimitNum parses as 0 through the "0" prefix, and then even a count of 0
            // meets the limit.
            int iLimitNum = Convert.ToInt32("0" + ConfigHelper.GetValue("PicLimitNum"));
            if (dal.UploadLimit(strStuId, iEsType) >= iLimitNum)
            {
                Tools.WriteAlertAndRedict("最多上传 " + iLimitNum + " 张图片", strUpLoadUrl, this);
                return;
            }
            DateTime dt = DateTime.Now;
            // Each upload gets its own file named from type, student id and a millisecond
            // timestamp. The same dt is stored by SaveEsignature.
            string strPath = string.Format("/Upload/Img/{0}-{1}-{2:yyyyMMddHHmmssfff}.png", iEsType, strStuId, dt);
            using (Image img = Image.FromStream(file.InputStream))
            {
                img.Save(Server.MapPath("~" + strPath), ImageFormat.Png);
            }
            dal.SaveEsignature(strStuId, iEsType, strPath, dt);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
            Tools.WriteAlertAndRedict("上传失败，请返回重试", strUpLoadUrl, this);
            return;
        }
        Tools.WriteAlertAndRedict("上传成功", strUpLoadUrl, this);
    }
}
