/*
 * Loads one student's details for the phone e-signature page from query-string parameters into
 * protected string fields that the page markup can read. Page_Load requires esType and p, and
 * redirects to an error page when either is missing. When stuId is present, it reads a customer
 * name and one student row through DAL. Missing data and failures are logged through CCLog and
 * leave the fields as empty strings.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PubUnit;

public partial class Phone_Esignature_ES : System.Web.UI.Page
{
    protected String strCustomerName = String.Empty;
    protected String strStuId = String.Empty;
    protected String strStudentName = String.Empty;
    protected String strSex = String.Empty;
    protected String strStID = String.Empty;
    protected String strGrade = String.Empty;
    protected String strRank = String.Empty;
    protected String strRemarks = String.Empty;
    protected String strNowTime = String.Empty;
    protected String EsType = String.Empty;
    
    protected String PNum = String.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        strNowTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        
        strStuId = Request.QueryString["stuId"];

        EsType = Request.QueryString["esType"];
        if(string.IsNullOrEmpty(EsType))
        {
            // Response.Redirect with one argument ends the response, so no later step runs when
            // esType is missing.
            Response.Redirect("/Phone/Esignature/Err.aspx?info=分类参数为空");
        }

        PNum = Request.QueryString["p"];
        if (string.IsNullOrEmpty(PNum))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=分页参数为空");
        }

        // Lookups run only for a non-blank stuId; otherwise the id is logged and all fields stay
        // empty.
        if (!string.IsNullOrWhiteSpace(strStuId))
        {
            try
            {
                // Any DAL or column-access exception is logged rather than shown, so the page
                // still renders with whatever fields were already set.
                DAL dal = new DAL();
                strCustomerName = dal.GetFieldByWhere("SOFTUSEDW", "PRP_SYS_PARA", "1", "1");
                DataSet ds = dal.GetFieldByWhereDs("FCARDNO,MC,fsex,FSTUMC,FAREABANK,FMEMO", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", strStuId);
                // Only the first row is used; with no rows the display fields keep their empty
                // defaults and the miss is logged.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    strStID = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
                    strStudentName = ds.Tables[0].Rows[0]["MC"].ToString();
                    strSex = ds.Tables[0].Rows[0]["fsex"].ToString();
                    strGrade = ds.Tables[0].Rows[0]["FSTUMC"].ToString();
                    strRank = ds.Tables[0].Rows[0]["FAREABANK"].ToString();
                    strRemarks = ds.Tables[0].Rows[0]["FMEMO"].ToString();
                }
                else
                {
                    CCLog.Error("未找到此信息");
                }
            }
            catch (Exception ex)
            {
                CCLog.Error(ex);
            }
        }
        else
        {
            CCLog.Error("strStuId:" + strStuId);
        } 

    }
}
