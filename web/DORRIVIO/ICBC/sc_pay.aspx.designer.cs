public partial class DORRIVIO_ICBC_sc_pay
{
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    protected System.Web.UI.WebControls.Button submit;
}
