/*
 * Sends one text message by issuing an HTTP GET to an SMS gateway, with the GB2312-encoded content
 * in the query string, and reports success from the gateway's numeric reply.
 */
using System.Text;
using System.Web;
using System.IO;

namespace DuanXin
{
    public class DuanXin
    {
        /// <summary>
        /// Returns true when the reply parses as zero or greater; a reply that is not an integer
        /// makes int.Parse throw rather than return false.
        /// </summary>
        public bool Post(string strPhone, string strNeirong)
        {
            // 转换成GB2312的编码
            strNeirong = HttpUtility.UrlEncode(strNeirong, Encoding.GetEncoding("gb2312"));

            string Url = "https://sdk2.028lk.com/sdk2/BatchSend2.aspx?CorpID=YOUR_CORP_ID" +
                       "&Pwd=YOUR_PASSWORD" +
                       "&Mobile=" + strPhone +
                       "&Content=" + strNeirong +
                       "&SendTime=";

            System.Net.HttpWebRequest Request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);

            using (System.Net.HttpWebResponse Response = (System.Net.HttpWebResponse)Request.GetResponse())
            using (StreamReader Reader = new StreamReader(Response.GetResponseStream(), Encoding.GetEncoding("gb2312")))
            {
                string resu = Reader.ReadToEnd();

                // For example, a reply of 0 or 5 returns true, and -1 returns false.
                if (int.Parse(resu) >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
