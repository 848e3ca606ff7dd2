/*
 * Reads the "code" query value, decrypts it with the configured app ID and secret, and looks up a
 * student name keyed by the text before the first hyphen; both values sit in protected fields for
 * the page markup.
 */
using System;

/// <summary>
/// 学生缴费二维码
/// </summary>
public partial class Phone_StudentPay_GetQRCode : System.Web.UI.Page
{
    #region 成员变量
    /// <summary>
    /// 二维码
    /// </summary>
    protected string strQRcode = string.Empty;
    /// <summary>
    ///学生姓名
    /// </summary>
    protected string strStudentName = string.Empty;
    #endregion

    #region 页面加载
    /// <summary>
    /// 页面加载
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {

        strQRcode = Request.QueryString["code"];
        if (string.IsNullOrWhiteSpace(strQRcode))
        {
            // A missing or blank code is logged and decryption is skipped, so the name stays
            // empty.
            CCLog.Error("strQRcode:" + strQRcode);
            return;
        }
        string appID = ConfigHelper.GetValue("wpff_appId");
        string Secret = ConfigHelper.GetValue("wpff_appSecret");
        string plainText = Util.Decrypt(strQRcode, appID, Secret);
        if (!string.IsNullOrWhiteSpace(plainText))
        {
            // For plain text "A-B", s[0] is "A", which is matched against Ftablename to read the
            // MC field.
            string[] s = plainText.Split('-');
            if (s != null && s[0] != null)
                strStudentName = new DAL().GetFieldByWhere("MC", "TALVEBEX_CUST_STU", "Ftablename", s[0]);
        }
    }
    #endregion
}
