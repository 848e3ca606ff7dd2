namespace ALRITOR.DORRIVIO.common
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
