/*
 * Sets up application-wide behaviour. At startup, configuration can launch up to two recurring
 * timers: one clears pre-registration data every few minutes, and one polls payment orders every
 * few seconds. It also registers a database-backed access-token cache for the WeChat or DingTalk
 * SDK, chosen by SysType. When IsSafeModeUse contains "0", each request is handed to a SqlChecker.
 * Every callback and handler creates its own DAL instance instead of sharing one.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Web;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Data;
using DingTalk.Sdk;

namespace ASP
{
    public class global_asax : System.Web.HttpApplication
    {
        /// <summary>
        /// Runs before each request. The mode test is a substring match, so any setting value
        /// containing the character 0 turns the check on.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            string IsSafeMode = ConfigHelper.GetValue("IsSafeModeUse");
            if (IsSafeMode.Contains("0"))
            {
                string UrlPath = "/SysErr.aspx";
                // The checker receives the current request, the response and the error page path.
                // What it inspects is decided inside SqlChecker.
                SqlChecker sqlCheck = new SqlChecker(this.Request, this.Response, UrlPath);
                sqlCheck.Check();
            }
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            string TimeSet = ConfigHelper.GetValue("TimeSet");
            if (!string.IsNullOrWhiteSpace(TimeSet))
            {
                // The interval is minutes converted to milliseconds, e.g. TimeSet "5" gives
                // 60*1000*5 = 300000 ms. A non-numeric value makes Convert.ToInt64 throw and ends
                // the rest of Application_Start.
                System.Timers.Timer tTimer = new System.Timers.Timer(60 * 1000 * Convert.ToInt64(TimeSet));//实例化Timer类，设置间隔时间为TimeSet分钟；   
                tTimer.Elapsed += new System.Timers.ElapsedEventHandler(TaskTimer_Elapsed);//到达时间的时候执行事件；   
                tTimer.AutoReset = true;//设置是执行一次（false）还是一直执行(true)；
                tTimer.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；
            }

            string TimeSet1 = ConfigHelper.GetValue("PayQueryTimeSet");
            if (!string.IsNullOrWhiteSpace(TimeSet1))
            {
                // This interval is in seconds, e.g. PayQueryTimeSet "30" gives 30000 ms. With no
                // SynchronizingObject set, Elapsed is raised on thread-pool threads, so handlers
                // run alongside requests.
                System.Timers.Timer tTimer = new System.Timers.Timer(1000 * Convert.ToInt64(TimeSet1));//实例化Timer类，设置间隔时间为PayQueryTimeSet秒；   
                tTimer.Elapsed += new System.Timers.ElapsedEventHandler(TaskTimer_PayQuery);//到达时间的时候执行事件；   
                tTimer.AutoReset = true;//设置是执行一次（false）还是一直执行(true)；
                tTimer.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；
            }

            DynamicUpdate.DynamicUpdate.ConnStr = System.Configuration.ConfigurationManager.AppSettings["ConnString"];
            string SysType = ConfigHelper.GetValue("SysType");
            if (SysType == "1")//公众号
            {
                // GetWxToken is called with DomainUrl joined directly to GetTokenUrl, before the
                // token cache is configured.
                Loogn.WeiXinSDK.WeiXin.GetWxToken(ConfigHelper.GetValue("DomainUrl") + ConfigHelper.GetValue("GetTokenUrl"));
                // The first callback stores a token whose expiry is 30 seconds earlier than
                // reported, e.g. expires_in 7200 is saved as now + 7170 s. The second callback
                // returns the first stored row's token for the appid, or an empty string if no row
                // exists.
                Loogn.WeiXinSDK.WeiXin.ConfigAccessTokenCache(
                credential =>
                {
                    DAL oDal = new DAL();
                    oDal.SaveWechatToken(credential.appid, credential.access_token, UtilHelper.FromDateTime(DateTime.Now.AddSeconds(credential.expires_in - 30)));
                },
                appid =>
                {
                    DAL oDal = new DAL();
                    var dstoken = oDal.GetWechatToken(appid);
                    if (dstoken.Tables["w_wechat_token"].Rows.Count > 0)
                    {
                        return Convert.ToString(dstoken.Tables["w_wechat_token"].Rows[0]["access_token"]);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            );
            }
            else if (SysType == "3")//钉钉
            {
                // DingTalk tokens go through the same DAL save and read methods as WeChat, keyed
                // by appid, so both share the w_wechat_token table. Any SysType other than "1" or
                // "3" registers no cache.
                DingTalk.Sdk.DingDing.ConfigGlobalCredential(DingConfig.AppId, DingConfig.AppSecret);
                DingTalk.Sdk.DingDing.ConfigAccessTokenCache(
                credential =>
                {
                    DAL oDal = new DAL();
                    oDal.SaveWechatToken(credential.appid, credential.access_token, UtilHelper.FromDateTime(DateTime.Now.AddSeconds(credential.expires_in - 30)));
                },
                appid =>
                {
                    DAL oDal = new DAL();
                    var dstoken = oDal.GetWechatToken(appid);
                    if (dstoken.Tables["w_wechat_token"].Rows.Count > 0)
                    {
                        return Convert.ToString(dstoken.Tables["w_wechat_token"].Rows[0]["access_token"]);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            );
            }
        }

        /// <summary>
        /// Timer callback for TimeSet. It calls DelPreRegStuData, takes the failure log path on a
        /// non-zero count, and writes both outcomes at error level.
        /// </summary>
        private void TaskTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DAL oDal = new DAL();
            int count = oDal.DelPreRegStuData();
            if (count != 0)
            {
                CCLog.Error("清除预报名数据失败");
                return;
            }
            CCLog.Error("清除预报名数据成功");
        }
        /// <summary>
        /// 支付订单主动查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TaskTimer_PayQuery(object sender, System.Timers.ElapsedEventArgs e)
        {
            // PayQueryTypeSet is read on every tick. "1" and "2" choose between two query classes,
            // while "3" or any other value does nothing.
            string PayType = ConfigHelper.GetValue("PayQueryTypeSet");
            switch (PayType)
            {
                case "1":
                    GarleLor.QueryNotify query = new GarleLor.QueryNotify();
                    Tuple<string, string> result = query.GetOrderQuery();
                    // A code of "0000" in Item1 selects the running message, and Item2 is not
                    // read.
                    if (result.Item1 == "0000")
                        CCLog.Error("支付主动调用正常运行用中");
                    else
                        CCLog.Error("支付主动调用运行失败");
                    break;
                case "2":
                    CalbeZo.YNQueryNotify queryYN = new CalbeZo.YNQueryNotify();
                    Tuple<string, string> resultYN = queryYN.GetOrderQuery();
                    if (resultYN.Item1 == "0000")
                        CCLog.Error("支付主动调用正常运行用中");
                    else
                        CCLog.Error("支付主动调用运行失败");
                    break;
                case "3":
                    break;
            }

        }


        protected void Application_End(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        void Application_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            string sUrl = Request.ServerVariables["SCRIPT_NAME"].ToLower();
            if (
                !sUrl.EndsWith("aspx") && !sUrl.EndsWith("ashx"))
            {
                return;
            }
        }
    }
}
