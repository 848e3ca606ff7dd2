/*
 * On every page load, copies DingConfig.ECorpId into the public CorpId field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;

public partial class SysAuth_Ding_JsApi : System.Web.UI.Page
{
    /// <summary>
    /// Holds an empty string until Page_Load calls GetConfig.
    /// </summary>
    public string CorpId = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        GetConfig();
    }

    /// <summary>
    /// 获取CorpId
    /// </summary>
    private void GetConfig()
    {
        CorpId = DingConfig.ECorpId;
    }
}
