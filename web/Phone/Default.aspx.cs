/*
 * Serves the mobile home page of the enrollment platform. Each load reads UI flags and module
 * switches from configuration, works out the caller's WeChat OpenID, and then routes the caller.
 * With SysType 1 it runs the WeChat web OAuth flow: it redirects to get a code when none is
 * present, and otherwise fills strConfig with a JS-SDK signature and exchanges the code for a
 * credential held in a static, lock-guarded cache. With SysType 2 or 3 the OpenID comes straight
 * from the query string. Goto then stores the OpenID in the session, binds or rebinds the
 * registration number in w_user through DAL, redirects students to the fee list and sets
 * MobileBindState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Loogn.WeiXinSDK;
using Utility;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using PubUnit;
using WeChatJsSdk.SdkCore;

/// <summary>
/// 迎新平台微信端主页
/// </summary>
public partial class Phone_Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// 卡充值状态
    /// </summary>
    protected string CardRecharge = string.Empty;

    /// <summary>
    /// 学生缴费状态
    /// </summary>
    protected string StuPay = string.Empty;

    /// <summary>
    /// 班主任查询状态
    /// </summary>
    protected string HeadMasterQuery = string.Empty;

    /// <summary>
    /// 收费处缴费统计状态
    /// </summary>
    protected string ChargeCount = string.Empty;

    /// <summary>
    /// 财务处缴费统计状态
    /// </summary>
    protected string FinancialCount = string.Empty;

    /// <summary>
    /// 校领导查询状态
    /// </summary>
    protected string LeaderQuery = string.Empty;

    /// <summary>
    /// 客户名称
    /// </summary>
    protected string strCustomerName = string.Empty;

    /// <summary>
    /// 权限JSON
    /// </summary>
    protected string strConfig = "0";

    /// <summary>
    /// 微信公共账号OPENID
    /// </summary>
    protected string strOpenID = string.Empty;

    /// <summary>
    /// 手机应用绑定情况
    /// </summary>
    /// <remarks>
    /// 1:绑定成功 <br/>
    /// 0:没有绑定或绑定失败 <br/>
    /// </remarks>
    protected string MobileBindState = "0";

    /// <summary>
    /// 系统的类型 1：正式(微信) 2：测试（本地） 3：演示
    /// </summary>
    protected string vSysType = "0";

    /// <summary>
    /// 学生来源模块 0：不开通 1：开通
    /// </summary>
    protected string strStudentModule = "0";

    /// <summary>
    /// 班主任来源模块 0：不开通 1：开通
    /// </summary>
    protected string strHeadMasterModule = "0";

    /// <summary>
    /// 物价来源模块 0：不开通 1：开通
    /// </summary>
    protected string strChargeModule = "0";

    /// <summary>
    /// 财务来源模块 0：不开通 1：开通
    /// </summary>
    protected string strFinanceModule = "0";

    /// <summary>
    /// 校领导模块 0：不开通 1：开通
    /// </summary>
    protected string strLeaderModule = "0";

    /// <summary>
    /// 短信拦截不通过模块是否启用0：不启用 1：启用
    /// </summary>
    protected string strUseAddMoneyModule = "0";

    /// <summary>
    /// Parsed from w_user.user_type inside Goto; it stays 0 when no row is found for the OpenID.
    /// </summary>
    protected int UserType=0;

    /// <summary>
    /// Process-wide cache of OAuth credentials keyed by the authorization code and shared by every
    /// request; each read and write goes through credsLock because Dictionary is not safe for
    /// concurrent writers.
    /// </summary>
    private static Dictionary<string, Loogn.WeiXinSDK.WebCredential> creds = new Dictionary<string, Loogn.WeiXinSDK.WebCredential>();
    private static readonly object credsLock = new object();
    /// <summary>
    /// Format slots: {0} app id, {1} app secret, {2} authorization code; GetCredential uses it the
    /// first time a code is seen.
    /// </summary>
    private static string TokenUrl = "https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code";
    /// <summary>
    /// Used by GetCredential instead of TokenUrl when a cached credential is within 30 seconds of
    /// expiry; {1} is the cached refresh_token.
    /// </summary>
    private static string RefreshTokenUrl = "https://api.weixin.qq.com/sns/oauth2/refresh_token?appid={0}&grant_type=refresh_token&refresh_token={1}";

    #region 属性定义
    /// <summary>
    /// 错误提示
    /// </summary>
    public ReturnCode error { get; set; }

 
    #endregion

    #region  页面初始化
    /// <summary>
    /// 页面载入
    /// </summary>
    /// <param name="sender">发送者</param>
    /// <param name="e">事件</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The electronic-signing URL is passed through to Goto, where it is the redirect target
        // whenever a binding fails.
        string pRegURL = ConfigHelper.GetValue("ESignatureUrl");
        // Runs outside the try block, but GetPageUiData catches its own errors, so a broken UI
        // config leaves the six flags empty instead of stopping the page.
        GetPageUiData();//获取UI页面
        // The state value round-trips through the OAuth redirect built below, so it is present
        // both before and after WeChat supplies a code; Goto expects it Base64-encoded.
        string qrSceneValue = Request.QueryString["state"];//获取带参数二维码信息(注册号)
        CCLog.Error("扫码后进入首页注册号"+qrSceneValue);
        try
        {
            string name = ConfigHelper.GetValue("SchoolName");
            string newName= ConfigHelper.GetValue("DispSchoolName");
            // Name fallback chain: DispSchoolName wins, then SchoolName, then the database value;
            // e.g. with both config keys blank the database value is shown.
            string dbName=new DAL().GetFieldByWhere("SOFTUSEDW", "PRP_SYS_PARA", "1", "1");
            string customerName = string.IsNullOrWhiteSpace(name) ? dbName : name;
            strCustomerName = string.IsNullOrWhiteSpace(newName) ? customerName : newName;
     
            // The module switches are copied as raw config strings with no default, so a missing
            // key replaces the "0" initial value with whatever ConfigHelper returns.
            strStudentModule = ConfigHelper.GetValue("StudentModule");
            strHeadMasterModule = ConfigHelper.GetValue("HeadMasterModule");
            strChargeModule = ConfigHelper.GetValue("ChargeModule");
            strFinanceModule = ConfigHelper.GetValue("FinanceModule");
            strLeaderModule = ConfigHelper.GetValue("LeaderModule");

            strUseAddMoneyModule = ConfigHelper.GetValue("jj_IsUseAddMoney");
            vSysType = ConfigHelper.GetValue("SysType");
            // A SysType other than 1, 2 or 3 skips identification entirely, leaving strOpenID
            // empty and MobileBindState "0".
            if (vSysType == "1")//微信公共账号
            {
                // Request.QueryString lookups are case-insensitive, so "Code" matches the code
                // parameter WeChat appends.
                string strAppId = string.Empty; string strAppSecret = string.Empty; string code = Request.QueryString["Code"];
                if (string.IsNullOrEmpty(code))
                {
                    CCLog.Error("code为空没有通过权限页面");
                    strAppId = ConfigHelper.GetValue("APPID");
                    // Builds an snsapi_base authorize URL that returns to this same page with the
                    // QR value as state; on that second pass a code is present and the else branch
                    // runs.
                    string strUrl = Loogn.WeiXinSDK.WeiXin.BuildWebCodeUrl(strAppId, HttpUtility.UrlEncode(Request.Url.Scheme + "://" + Request.Url.Host + this.ResolveUrl("~/Phone/Default.aspx")), "snsapi_base", qrSceneValue);
                    CCLog.Error("strUrl:" + strUrl);
                    // Response.Redirect ends the response by throwing ThreadAbortException, which
                    // the catch at the bottom logs before the runtime rethrows it.
                    Response.Redirect(strUrl);
                }
                else
                {
                    CCLog.Error("UserBind通过权限页面");
                    strAppSecret = ConfigHelper.GetValue("APPSECRET");
                    strAppId = ConfigHelper.GetValue("APPID");

                    // Called before the code exchange, so strConfig is filled even when the
                    // exchange later fails.
                    GetConfig(strAppId, strAppSecret);
                    // On a WeChat error reply GetCredential returns a credential carrying only
                    // error, so openid is empty and the logging branch below runs.
                    Loogn.WeiXinSDK.WebCredential cred = GetCredential(strAppId, strAppSecret, code);
                     strOpenID = cred.openid;
                    CCLog.Error("strOpenID:"+strOpenID);
                    if (!string.IsNullOrWhiteSpace(strOpenID))
                    {
                     
                        Goto(strOpenID, qrSceneValue, pRegURL);
                    }
                    else
                    {
                        CCLog.Error("微信strOpenID不能为空,微信认证失败！");
                    }
                }

            }
            else if (vSysType == "2")
            {
                CCLog.Error(strOpenID);
                // In test and demo modes no OAuth takes place; the OpenID is trusted as given in
                // the query string.
                strOpenID = Request.QueryString["openid"];
                if (!string.IsNullOrWhiteSpace(strOpenID))
                {
                    Goto(strOpenID, qrSceneValue, pRegURL);//网签进入缴费页面                       
                }
                else
                {
                    // Without an openid, test mode sends the user to DomainUrl + a_callBackUrl,
                    // while demo mode below uses d_callBackUrl.
                    Response.Redirect(ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("a_callBackUrl"));//跳回认证页面
                }
            }
            else if(vSysType=="3")
            {
                strOpenID = Request.QueryString["openid"];
                if (!string.IsNullOrWhiteSpace(strOpenID))
                {
                    Goto(strOpenID, qrSceneValue, pRegURL);//网签进入缴费页面  
                }
                else
                {
                    Response.Redirect(ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("d_callBackUrl"));//跳回认证页面
                }
            }
          
        }
        catch(Exception ex)
        {
            // Any failure, from config, DAL or the credential call, is only logged; the page still
            // renders with whatever the fields hold at that point.
            CCLog.Error(ex);
        }
       
    }
    #endregion

    #region 获取JSON配置字符串
    /// <summary>
    /// 获取JSON配置字符串
    /// </summary>
    private void GetConfig(string strAppId, string strAppSecret)
    {
        try
        {
            // Builds the JS-SDK signature package, serializes it to JSON and stores it in
            // strConfig; if anything throws, strConfig keeps its initial "0".
            bool isDebug = false;
            JSSDK jssdk = new JSSDK(strAppId, strAppSecret, isDebug);
            SignPackage package = jssdk.GetSignPackage((JsApiEnum)15335948295L);

            JavaScriptSerializer jss = new JavaScriptSerializer();
            strConfig = jss.Serialize(package);
            CCLog.Error("strConfig" + strConfig);
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
    }
    #endregion
    #region 工具方法
    /// <summary>
    /// 执行获取数据中心统一请求方法
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    public static Tuple<Stream, string, string> HttpGet(string action)
    {
        // Synchronous GET with a 20-second timeout; the using declaration disposes the response
        // when the method returns.
        HttpWebRequest request = WebRequest.Create(action) as HttpWebRequest;
        request.Method = "GET";
        request.Timeout = 20000;
        using HttpWebResponse response = request.GetResponse() as HttpWebResponse;
        Stream responseStream = response.GetResponseStream();
        var contentType = response.ContentType;
        // The content type decides the result shape: a type containing "json" or "text" (e.g.
        // "application/json") yields (null, contentType, body), anything else yields (stream,
        // contentType, ""). The callers in this file read only Item3, so a binary reply reaches
        // them as an empty string.
        if (contentType.IndexOf("json") >= 0 || contentType.IndexOf("text") >= 0)
        {
            using (var sr = new StreamReader(responseStream))
            {
                var result = sr.ReadToEnd();
                return new Tuple<Stream, string, string>(null, contentType, result);
            }
        }
        else
        {
            var stream = new MemoryStream();
            // Copies the binary body in 4 KB chunks into a MemoryStream, so the caller's copy
            // outlives the disposed response.
            byte[] bArr = new byte[4096];
            int size = 0;
            while ((size = responseStream.Read(bArr, 0, bArr.Length)) != 0)
            {
                stream.Write(bArr, 0, size);
            }
            // Rewinds so the caller reads from the first byte.
            stream.Position = 0;
            return new Tuple<Stream, string, string>(stream, contentType, string.Empty);
        }
    }
    #endregion
    #region 获取认证Token

    /// <summary>
    /// 获取认证Token
    /// </summary>
    /// <param name="appId">微信授权账号编号</param>
    /// <param name="appSecret">微信授权账号秘钥</param>
    /// <param name="code">授权码</param>
    internal static Loogn.WeiXinSDK.WebCredential GetCredential(string appId, string appSecret, string code)
    {
 
            JavaScriptSerializer js = new JavaScriptSerializer();
            Loogn.WeiXinSDK.WebCredential cred = null;
            bool found;
            lock (credsLock)
            {
                // Only the dictionary access is locked; the HTTP calls run outside the lock, so
                // two requests carrying the same code can both fetch, and the last write wins.
                found = creds.TryGetValue(code, out cred);
            }
            if (found)
            {
                // Refreshes 30 seconds early: with add_time 10:00:00 and expires_in 7200, a
                // refresh happens once the clock passes 11:59:30.
                if (cred.add_time.AddSeconds(cred.expires_in - 30) < DateTime.Now)
                {
                    string content = HttpGet(string.Format(RefreshTokenUrl, appId, cred.refresh_token)).Item3;
                    // The raw body is tested for "errcode" to tell an error reply apart; error
                    // credentials are returned but never cached, so a later call with the same
                    // code tries again.
                    if (content.IndexOf("errcode") >= 0)
                    {
                        cred = new Loogn.WeiXinSDK.WebCredential();
                        cred.error = js.Deserialize<ReturnCode>(content);
                    }
                    else
                    {
                        cred = js.Deserialize<Loogn.WeiXinSDK.WebCredential>(content);
                        // add_time is not part of the reply, so it is stamped here and drives the
                        // expiry check above.
                        cred.add_time = DateTime.Now;
                        lock (credsLock)
                        {
                            creds[code] = cred;
                        }
                    }
                }
                return cred;
            }
            else
            {
                // First sight of this code: exchange it at TokenUrl and cache the result under the
                // code.
                string content = HttpGet(string.Format(TokenUrl, appId, appSecret, code)).Item3;
                if (content.IndexOf("errcode") >= 0)
                {
                    cred =new Loogn.WeiXinSDK.WebCredential();
                    cred.error = js.Deserialize<ReturnCode>(content);
                }
                else
                {
                    cred = js.Deserialize<Loogn.WeiXinSDK.WebCredential>(content);
                    cred.add_time = DateTime.Now;
                    lock (credsLock)
                    {
                        creds[code] = cred;
                    }
                }
                return cred;
            }
      
    }
    #endregion
    #region 快速跳转【备用方法】
    /// <summary>
    /// 快速跳转【备用方法】
    /// </summary>
    /// <param name="strStuId"></param>
    /// <param name="strOpenId"></param>
    void FastPay( string strStuId, string strOpenId)
    {
        try
        {
            // The database state is checked first and a blank value becomes "0"; Contains means
            // any value holding a "1" (e.g. "1" or "10") triggers the redirect.
            string strIsFastPay = new DAL().GetFastPayState(strStuId);
            strIsFastPay = string.IsNullOrWhiteSpace(strIsFastPay) ? "0" : strIsFastPay;
            CCLog.Error("Default---strIsFastPay:" + strIsFastPay + ",strOpenId:" + strOpenId);
            if (strIsFastPay.Contains("1"))
            {
                Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + strOpenId);
            }
            else
            {
                // Reached only when the database does not enable fast pay; the IsFastPay config
                // key is then applied with the same blank-to-"0" and Contains("1") rules.
                string config_IsFastPay = ConfigHelper.GetValue("IsFastPay");
                strIsFastPay = string.IsNullOrWhiteSpace(config_IsFastPay) ? "0" : config_IsFastPay;
                if (strIsFastPay.Contains("1"))
                {
                    Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + strOpenId);
                }
                else
                {
                    // No redirect happens, so the caller goes on to render the home page.
                    CCLog.Error("Default---strIsFastPay:" + strIsFastPay + ":不是快速缴费状态,strOpenId:" + strOpenId);
                }
            }
        }
        catch (Exception ex)
        {
            // The redirects above throw ThreadAbortException inside this try, and this catch logs
            // its message before the runtime rethrows it.
            CCLog.Error(ex.Message);
        }
    }
    #endregion
    #region  获取页面UI配置
    /// <summary>
    /// 获取页面UI配置
    /// </summary>
    void GetPageUiData()
    {
        try
        {
            // Reads the UI switches from XmlSet/UiConfig.xml; if loading fails or returns null,
            // the exception is logged and the six flags stay empty.
            string strFilePath = Server.MapPath("~/XmlSet/UiConfig.xml");
            Model.UiPageModel model = DataAccess.UiPageData.GetPageUiData(strFilePath);
            CardRecharge = model.CardRecharge;
            StuPay = model.StuPay;
            HeadMasterQuery = model.HeadMasterQuery;
            ChargeCount = model.ChargeCount;
            FinancialCount = model.FinancialCount;
            LeaderQuery = model.LeaderQuery;
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
    }
    #endregion

    #region 跳转页面
    /// <summary>
    /// 跳转页面
    /// </summary>
    /// <param name="strOpId">微信OPENID</param>
    /// <param name="strQRCodeStuId">带参数二维码</param>
    /// <param name="strESignatureUrl">重定向网签地址</param>
    void Goto(string strOpId, string strQRCodeStuId, string strESignatureUrl)
    {
        // The OpenID is put into the session before any database check, so it is there even when
        // the binding below fails.
        Utility.SessionUtil.LoginAdd(strOpId);
        DAL dal = new DAL();
        if (!string.IsNullOrWhiteSpace(strQRCodeStuId))
        {
            CCLog.Error("Default，strQRCodeStuId：" + strQRCodeStuId);
            // The raw state value is logged above and only then decoded from Base64 as UTF-8 into
            // the registration number used for every later lookup.
            strQRCodeStuId = Util.DecodeBase64("utf-8", strQRCodeStuId);
            string strSchoolName = ConfigHelper.GetValue("SchoolName");
            //学生注册号【带参数扫描】
            if (dal.CheckUser("学生", strQRCodeStuId, strSchoolName) == 1)//有参数OpenId【注号是否存在】
            {
                CCLog.Error("有参数：注册号：" + strQRCodeStuId + ",openId：" + strOpId);
                    //通过OpenId获取w_user表数据
                    DataSet ds = new DAL().GetFieldByWhereDs("user_type,user_id,user_ids", "w_user", "open_id", strOpId);
                    // A null DataSet or an empty first table both count as "no account for this
                    // OpenID".
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        CCLog.Error("学生open_id存在");
                        //获取用户类型
                        UserType = Convert.ToInt32("0" + ds.Tables[0].Rows[0]["user_type"].ToString());
                        //获取用户ID
                        string dbUserID = ds.Tables[0].Rows[0]["user_id"].ToString();

                        //1:学生 2：班主任 3：收费处 4：财务处 5：校领导
                        if (UserType==1 && dbUserID.Contains(strQRCodeStuId))//用户类型为学生，网签通过
                        {
                            // Matches with Contains, not equality, so any stored user_id that
                            // includes the registration number as a substring counts; e.g. stored
                            // "A123" with QR "123" passes.
                            CCLog.Error("通过网签");
                            MobileBindState = "1";
                            Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + strOpId);

                        }
                        else if (UserType == 1 && dbUserID != strQRCodeStuId)//用户类型为学生，网签不通过
                        {
                            // A student account whose user_id does not contain this registration
                            // number: IsUsers decides between switching to an existing link
                            // (UpdateStu) and adding a new one (SaveUsers).
                            CCLog.Error("OpenId存在，注册号不相同");
                            
                            //当前网签为其它孩子，则为当前孩子赋值
                            if (dal.IsUsers(strQRCodeStuId, strOpId))
                            {
                                CCLog.Error("存在，不是当前注册号，更新为当前注册号");
                                int iup_id = dal.UpdateStu(strQRCodeStuId, strOpId);
                                // A positive count from UpdateStu means the row changed; zero or
                                // less is treated as failure.
                                if (iup_id > 0)
                                {
                                    MobileBindState = "1";
                                    Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + strOpId);
                                }
                                else
                                {
                                    CCLog.Error("此家长存在多个孩子，当前孩子已存在，更新为当前学生失败！");
                                    MobileBindState = "0";
                                    // On failure the user is shown the message and sent back to
                                    // the signing URL instead of the fee list.
                                    Tools.WriteAlertAndRedict("此家长存在多个孩子，当前孩子已存在，更新为当前学生失败！", strESignatureUrl, this);//重定向上一个URL地址
                                }
                                return;
                            }
                            else
                            {
                                CCLog.Error("不存在，保存在当前用户下面，且更新为当前用户");
                                int iSaveStu = dal.SaveUsers(strQRCodeStuId, strOpId);
                                if (iSaveStu > 0)
                                {
                                    MobileBindState = "1";
                                    Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + strOpId);
                                }
                                else
                                {
                                    CCLog.Error("此家长存在多个孩子，当前孩子不存在，更新为当前孩子失败！");
                                    MobileBindState = "0";
                                    Tools.WriteAlertAndRedict("此家长存在多个孩子，当前孩子不存在，更新为当前孩子失败！", strESignatureUrl, this);//重定向上一个URL地址
                                }

                            }

                        }
                        else
                        {
                            // Every user type other than 1, including 0 from a blank column, lands
                            // here and is converted to a student binding through SaveTeacherToStu.
                            CCLog.Error("此老师没有权限进入此通道直接更新成学生权限缴费!");
                            //更新个人信息为学生权限
                            int iSaveTeaToStu = dal.SaveTeacherToStu(strQRCodeStuId, strOpId);
                            if (iSaveTeaToStu > 0)
                            {
                                MobileBindState = "1";
                                Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + strOpId);
                            }
                            else
                            {
                                CCLog.Error("此老师更新为学生权限失败！");
                                MobileBindState = "0";
                                Tools.WriteAlertAndRedict("网签失败,请重新进入迎新系统网签！", strESignatureUrl, this);//重定向上一个URL地址
                            }
                
                            return;
                
                        }

                    }
                    else//当id与open都不存在时，插入记录(一个账户对应多个注册号)//微信绑定
                    {

                        // No w_user row exists for this OpenID, so a new one is inserted with user
                        // type 1; a failure here logs only and shows no alert or redirect.
                        int iRe = dal.SaveWeiXinUser(1, strQRCodeStuId, strOpId);
                        CCLog.Error("注册号和OPENID两个都不存在，绑定学生iRe:" + iRe);
                        if (iRe > 0)
                        {
                            MobileBindState = "1";
                            Response.Redirect("/Phone/StudentPay/PayFeeList.aspx?oi=" + strOpId);
                        }
                        else
                        {
                            MobileBindState = "0";
                            CCLog.Error("注册号和OPENID写入失败,网签失败");
                        }
                    }
                }
                else
                {
                    //学生不存在，网签失败！
                    CCLog.Error("学生不存在，网签失败！");
                    // CheckUser returned something other than 1, so the registration number is
                    // treated as unknown.
                    MobileBindState = "0";
                    Tools.WriteAlertAndRedict("学生不存在,请重新进入迎新系统网签！", strESignatureUrl, this);//重定向上一个URL地址
                }

        }
        else//无参数OpenId【注号是否存在】
        {

                    // Without a QR value only the existing binding is read; user_ids is not
                    // selected on this path.
                    DataSet ds = new DAL().GetFieldByWhereDs("user_type,user_id", "w_user", "open_id", strOpId);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        CCLog.Error("无参数：strOpId存在绑定:" + strOpId);
                        UserType = Convert.ToInt32("0" + ds.Tables[0].Rows[0]["user_type"].ToString());
                        //获取用户ID
                        string dbUserID = ds.Tables[0].Rows[0]["user_id"].ToString();
                        //1:学生 2：班主任 3：收费处 4：财务处 5：校领导
                        if (UserType == 1)
                        {
                            // Only students go through FastPay, which may redirect to the fee
                            // list; types 2 to 5 are marked bound and stay on this page.
                            MobileBindState = "1";
                            FastPay(dbUserID, strOpId);
                        }
                        else if (UserType == 2)
                        {
                            MobileBindState = "1";
                        }
                        else if (UserType == 3)
                        {
                            MobileBindState = "1";
                        }
                        else if (UserType == 4)
                        {
                            MobileBindState = "1";
                        }
                        else if (UserType == 5)
                        {
                            MobileBindState = "1";
                        }
                        else
                        {

                            // A user_type outside 1 to 5 is treated as unbound.
                            MobileBindState = "0";
                            CCLog.Error("你没有权限进入此通道！");
                        }
                    }
                    else  //系列号是否存在【1、手机号绑定注册号】
                    {
                        CCLog.Error("无参数：注册号：" + strQRCodeStuId + ",openId：" + strOpId);
                        CCLog.Error("无参数：无注号，微信认证失败！");
                        // No account and no registration number: the page renders unbound, with no
                        // redirect.
                        MobileBindState = "0";
                    }

                }
    }
    #endregion
}
