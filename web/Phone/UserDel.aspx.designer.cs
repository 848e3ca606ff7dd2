public partial class Phone_UserDel
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
