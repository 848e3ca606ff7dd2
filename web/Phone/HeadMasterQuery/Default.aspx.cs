/*
 * On load, reads a configuration flag, Base64-encodes the raw request URL, and resolves the "oi"
 * query value through two lookups to a staff name, storing each result in protected fields.
 */
using System;
using System.Data;
using Utility;
//查询师傅



   public partial class Phone_HeadMasterQuery_Default : System.Web.UI.Page
    {

        #region   golbal filed

        protected string strOpenID = string.Empty;

        protected string strSTUFF_NAME = string.Empty;
        protected string strUrl = string.Empty;

        protected string strIsHeadMasterDaKa = string.Empty;

        #endregion



        protected void Page_Load(object sender, EventArgs e)
        {
            


             
            strIsHeadMasterDaKa = ConfigHelper.GetValue("IsHeadMasterDaKa");

            // A missing or blank setting falls back to "1".
            strIsHeadMasterDaKa = string.IsNullOrWhiteSpace(strIsHeadMasterDaKa) ? "1" : strIsHeadMasterDaKa; 

            strUrl = Util.EncodeBase64("utf-8", Request.RawUrl);

            strOpenID = Request.QueryString["oi"];

            CCLog.Error("strMasterName--strOpenID:" + strOpenID);

            // The user_id found here becomes the AUTOID value in the next lookup.
            string strAUTOID = new DAL().GetFieldByWhere("user_id", "w_user", "open_id", strOpenID);


            // The where argument adds a fixed FTYPE='新建' condition ahead of AUTOID.
            strSTUFF_NAME = new DAL().GetFieldByWhere("STUFF_NAME", "PRP_STUFF_INFO", "FTYPE='新建' and AUTOID", strAUTOID);



        }



    }
