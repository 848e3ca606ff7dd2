#pragma warning disable 1591

/// <summary>
/// cd_bank_addmoney_pay class.
/// </summary>
public partial class DORRIVIO_Bank_cd_bank_addmoney_pay : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    /// <summary>
    /// submit control.
    /// </summary>
    /// <remarks>
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button submit;
    
    /// <summary>
    /// Form1 control.
    /// </summary>
    /// <remarks>
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
}
