#pragma warning disable 1591

/// <summary>
/// Phone_Esignature_ES 的类。
/// </summary>
/// <remarks>
/// 自动生成的类。
/// </remarks>
public partial class Phone_Esignature_ES : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    
    /// <summary>
    /// Profile 属性。
    /// </summary>
    /// <remarks>
    /// 自动生成的属性。
    /// </remarks>
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            // The cast throws if Context.Profile is not a DefaultProfile.
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    /// ApplicationInstance 属性。
    /// </summary>
    /// <remarks>
    /// 自动生成的属性。
    /// </remarks>
    protected global::ASP.global_asax ApplicationInstance {
        get {
            // The cast throws if the running application instance is not global_asax.
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}

#pragma warning restore 1591
