#pragma warning disable 1591

/// <summary>
/// pay_aspx class.
/// </summary>
public partial class DORRIVIO_SBPay_pay : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    
    /// <summary>
    /// submit control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button submit;
    
    /// <summary>
    /// Form1 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
}

#pragma warning restore 1591
