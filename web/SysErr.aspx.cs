/*
 * A Web Forms page that exposes typed accessors for the current request's profile and application
 * instance, with warning 1591 for missing XML comments suppressed until the end.
 */
#pragma warning disable 1591

namespace ASP {
    
    
    /// <summary>
    /// The IRequiresSessionState marker makes ASP.NET give this page read-write session state.
    /// </summary>
    public class SysErr : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
        
        /// <summary>
        /// Profile 属性。
        /// </summary>
        protected global::System.Web.Profile.DefaultProfile Profile {
            get {
                // The cast throws InvalidCastException if Context.Profile is not a DefaultProfile.
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// ApplicationInstance 属性。
        /// </summary>
        protected global::ASP.global_asax ApplicationInstance {
            get {
                // The cast throws InvalidCastException unless the application instance is a
                // global_asax.
                return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }

        /// <summary>
        /// Page_Load 方法。
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e) {
    }
}
}

#pragma warning restore 1591
