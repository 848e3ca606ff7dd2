using System.Web;
using System.Web.UI;

namespace PubUnit
{
    public class Tools
    {
        /// <summary>
        /// 弹出提示后跳转
        /// </summary>
        public static void WriteAlertAndRedict(string msg, string url, Page page)
        {
            page.Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');window.location.href='" + HttpUtility.JavaScriptStringEncode(url) + "';</script>");
        }
    }
}
