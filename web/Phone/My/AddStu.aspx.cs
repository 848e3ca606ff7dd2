/*
 * Page code-behind that, on load, copies the "oi" query-string value into a protected field, which
 * pages can read during rendering.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Phone_My_AddStu : System.Web.UI.Page
{
    /// <summary>
    /// Key for OpenID
    /// </summary>
    protected string strOpenID = string.Empty;

    
    protected void Page_Load            (         object             sender,
                                     EventArgs               e)
        {
            // An absent parameter yields null, and the next step turns null or whitespace-only
            // values into an empty string.
            this.strOpenID = Request.QueryString["oi"];

            //set default
            this.strOpenID = (String.IsNullOrWhiteSpace(this.strOpenID) ? "" : this.strOpenID);


        }
}
