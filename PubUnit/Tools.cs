/*
 * Writes an inline script into the page's response that shows an alert and then navigates to the
 * URL when one is given.
 */
using System.Web;
using System.Web.UI;

namespace PubUnit
{
    public class Tools
    {
        /// <summary>
        /// 弹出提示后跳转（地址为空时只提示）
        /// </summary>
        public static void WriteAlertAndRedict(string msg, string url, Page page)
        {
            string redirect = string.IsNullOrEmpty(url) ? "" : "window.location.href='" + HttpUtility.JavaScriptStringEncode(url) + "';";
            // JavaScriptStringEncode escapes quotes, so a message containing ' stays inside the
            // alert string.
            page.Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');" + redirect + "</script>");
        }
    }
}
