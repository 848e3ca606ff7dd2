/*
 * Works out the customer name for the user agreement page, using a configured value if one is set
 * and otherwise a value read from the database.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using DataAccess;

public partial class Phone_Bind_UserAgreement : System.Web.UI.Page
{
    protected string strCustomerName = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            DAL dal = new DAL();
            string customerName = ConfigHelper.GetValue("UserAgreementSchoolName");
            // This query runs even when the configured name is set.
            string dbCustomerName = dal.GetFieldByWhere("SOFTUSEDW", "PRP_SYS_PARA", "1", "1");

            // A whitespace-only configured value counts as unset.
            strCustomerName = (String.IsNullOrWhiteSpace(customerName)) ? dbCustomerName : customerName;
        }
        catch (Exception ex)
        {
            // Any exception is logged and swallowed, so strCustomerName stays empty and the page
            // still renders.
            CCLog.Error(ex);
        }
    }
}
