/*
 * Reads sId from the query string into StuId, redirecting to an error page when missing or empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Phone_Esignature_ESList : System.Web.UI.Page
{
    protected string StuId = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
       
         StuId = Request.QueryString["sId"];//获取参数
        if (string.IsNullOrEmpty(StuId))
        {
            // The single-argument Redirect also ends the response.
            Response.Redirect("/Phone/Esignature/Err.aspx?info=注册参数为空");
        }
    }
}
