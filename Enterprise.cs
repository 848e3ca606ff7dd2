/*
 * Talks to the DingTalk open API using a token from DingDing.GetAccessToken. GetCurrentUser swaps
 * a login code for the user's details, and GetTickets fetches a JSAPI ticket.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DingTalk.Sdk;


    public class Enterprise
    {
        public static Dictionary<string, string> GetCurrentUser(string code)
        {
            string access_token = DingDing.GetAccessToken();

            string url = "https://oapi.dingtalk.com/topapi/v2/user/getuserinfo?access_token=" + access_token;

            // The API expects the code as a JSON body of the form {"code": value}.
            Dictionary<string, string> json = new Dictionary<string, string>();
            json.Add("code", code);
            string param = JsonConvert.SerializeObject(json);

            var result = HttpHelper.Post(url, param);

            // Logs the raw reply before parsing, so a failed call can still be traced afterwards.
            DingCore.WriteLog("result:" + result, "钉钉支付类");

            // The reply is first parsed into a loose map, because its "result" part is a nested
            // object.
            Dictionary<string, object> resultObj = (Dictionary<string, object>)JsonConvert.DeserializeObject(result, typeof(Dictionary<string, object>));

            if (resultObj.Count > 0)
            {
                // An errcode of 0 means success. The nested result is then turned back into JSON
                // text and parsed again into string pairs, and any other code throws with the
                // API's errmsg.
                if (0.Equals(Convert.ToInt32(resultObj["errcode"])))
                {
                    return (Dictionary<string, string>)JsonConvert.DeserializeObject(resultObj["result"].ToString(), typeof(Dictionary<string, string>));
                }
                else
                    throw new NoLogException(resultObj["errmsg"].ToString());
            }

            else
            {
                // An empty JSON object means the call gave nothing usable.
                throw new NoLogException("接口调用失败");
            }
        }

        public static string GetTickets()
        {
            string Url = "https://oapi.dingtalk.com/get_jsapi_ticket?access_token={0}&type=jsapi";
            string access_token = DingTalk.Sdk.DingDing.GetAccessToken();
            var result = HttpHelper.Get(string.Format(Url, access_token));
            // Only the ticket field of the reply is returned.
            var record = JsonConvert.DeserializeObject<JsApiTicket>(result);
            return record.ticket;
        }


    }
