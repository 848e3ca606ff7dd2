/*
 * Reads the surl and scode query-string values on load, HTML-encodes them, and exposes them as
 * protected fields for the page markup.
 */
using System;
using System.Web;
using System.Web.UI;

public partial class Phone_StudentPay_ElecInvoiceQuery : System.Web.UI.Page
{
    protected string Scode = string.Empty;
    protected string Surl = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        Surl = HttpUtility.HtmlEncode(Request.QueryString["surl"]);
        Scode = HttpUtility.HtmlEncode(Request.QueryString["scode"]);
    }
}
