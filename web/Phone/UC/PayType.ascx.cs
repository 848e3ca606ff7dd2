/*
 * Loads a payment-method message from the "MsgPay" configuration value into the public strMsg
 * field when the control loads, unless the hosting page set PMsgID to 1.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Model;
using System.Data.SqlClient;

public class Phone_UC_PayType : System.Web.UI.UserControl
{
    //支付方式消息
    private int pMsgID;
    public int PMsgID { set { this.pMsgID = value; } }
    public string strMsg = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        // A value of 1 leaves strMsg empty.
        if (pMsgID == 1)
        {
            return;
        }
        strMsg = ConfigHelper.GetValue("MsgPay");
    }
}
