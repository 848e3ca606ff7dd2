using System;
using System.Web;
using System.Web.UI;

public partial class Phone_StudentPay_FElecInvoiceQuery : System.Web.UI.Page
{
    /// <summary>
    /// 页面默认方法
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on every request, postbacks included; a missing key yields null, replacing the
        // empty-string default.
        Surl = Request.QueryString["surl"];
        // Values are read as raw query text, not validated.
        Scode = Request.QueryString["scode"];
    }

    /// <summary>
    /// 用户登录状态文件
    /// </summary>
    protected string Scode = string.Empty;

    /// <summary>
    /// 回跳页路径
    /// </summary>
    protected string Surl = string.Empty;
}
