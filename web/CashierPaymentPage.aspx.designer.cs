public partial class CashierPaymentPage
{
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    protected System.Web.UI.WebControls.Button submit;
}
