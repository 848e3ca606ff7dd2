/*
 * Static helpers for a web application: they turn DataTable rows into hashtables, build absolute
 * URLs from the current request, do page-number arithmetic, convert Unix-style timestamps, and
 * make random nonces and numeric IDs. The HTTP helpers each build an HttpWebRequest, write the
 * whole body, then call GetResponse and read the reply as a string. The JObject builders make
 * small parameter objects whose JSON text, through ToJson, can serve as the body string those POST
 * helpers take. The only shared state is the static 1970 epoch used by FromUnixTime and
 * FromDateTime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Text;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections;
using System.Security.Cryptography;


/// <summary>
/// 工具辅助类
/// </summary>
public class UtilHelper
{
    /// <summary>
    /// 将DataTable转换成List<Hashtable>对象
    /// </summary>
    /// <param name="dtA"></param>
    /// <returns></returns>
    public static List<Hashtable> DataTable2List(DataTable dtA)
    {
        // Each row becomes one Hashtable keyed by column name, in row order. Null cells arrive as
        // DBNull.Value rather than null, and a table with no rows yields an empty list.
        List<Hashtable> newList = new List<Hashtable>();
        foreach (DataRow dr in dtA.Rows)
        {
            Hashtable ht = new Hashtable();
            foreach (DataColumn dc in dtA.Columns)
            {
                ht[dc.ColumnName] = dr[dc.ColumnName];
            }
            newList.Add(ht);
        }
        return newList;
    }

    #region 获取项目的本地访问地址

    public static string AbsoluteUrl(string vpath)
    {
        return HttpContext.Current.Request.Url.Scheme + "://" +
            HttpContext.Current.Request.Url.Authority +
            VirtualPathUtility.ToAbsolute(vpath);
    }
    #endregion

    /// <summary>
    /// Divides Start by PageSize and rounds any fraction up: Start 20 with PageSize 10 gives 2.0
    /// and returns 2, while Start 25 gives 2.5 and returns 3.
    /// </summary>
    public static int GetPageIndex(int Start, int PageSize)
    {
        // The cast to double keeps the fraction that integer division would drop.
        double pageIndex = Start / (double)PageSize;
        if ((int)pageIndex == pageIndex)
        {
            return (int)pageIndex;
        }
        else
        {
            // A non-integral quotient always prints with a decimal point in the invariant culture,
            // so this branch rounds up.
            if (pageIndex.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf('.') != -1)
            {
                return (int)pageIndex + 1;
            }
            else
            {
                return (int)pageIndex;
            }
        }
    }

    /// <summary>
    /// Uses the same division but returns one more than GetPageIndex in both branches: Start 20
    /// with PageSize 10 gives 2.0 and returns 3, while Start 25 gives 2.5 and returns 2 + 2 = 4.
    /// </summary>
    public static int GetPageIndexFroWeChat(int Start, int PageSize)
    {
        double pageIndex = Start / (double)PageSize;
        if ((int)pageIndex == pageIndex)
        {
            return (int)pageIndex + 1;
        }
        else
        {
            if (pageIndex.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf('.') != -1)
            {
                return (int)pageIndex + 2;
            }
            else
            {
                return (int)pageIndex;
            }
        }
    }



   
    #region 时间戳转化(php Unix时间戳)
    /// <summary>
    /// This is the epoch shared by FromUnixTime and FromDateTime; its Kind is Unspecified, so the
    /// DateTimes they produce carry no time zone.
    /// </summary>
    static DateTime UnixTimeShow = new DateTime(1970, 1, 1);

    public static DateTime FromUnixTime(long timeStamp)
    {
        // Adds 8 hours (8 * 3600 seconds) to the timestamp before converting seconds to ticks past
        // the epoch. So 0 gives 1970-01-01 08:00:00 and 86400 gives 1970-01-02 08:00:00.
        return new DateTime((timeStamp + 8 * 3600) * TimeSpan.TicksPerSecond + UnixTimeShow.Ticks);
    }

    public static long FromDateTime(DateTime dateTime)
    {
        // Inverse of FromUnixTime: integer division drops any sub-second ticks, then 8 hours are
        // subtracted, so 1970-01-01 08:00:00 gives 0. The Kind of dateTime is ignored.
        return (dateTime.Ticks - UnixTimeShow.Ticks) / TimeSpan.TicksPerSecond - 8 * 3600;
    }

    #endregion

    #region timestamp转换成 DateTime的第2种方式

    public static uint GetUnixTimeStamp(DateTime dt)
    {
        // TimeZone.ToLocalTime treats this unspecified-kind date as UTC and shifts it by the
        // machine's offset, so dt is expected in local time.
        DateTime UtcStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        // Convert.ToUInt32 rounds to the nearest second and throws OverflowException when dt is
        // before the epoch or beyond the uint range.
        return Convert.ToUInt32((dt - UtcStart).TotalSeconds);
    }

    public static uint GetUnixTimeStamp()
    {
        return GetUnixTimeStamp(DateTime.Now);
    }

    /// <summary>
    /// 获取GUID
    /// </summary>
    /// <returns></returns>
    public static string GetNewGuidID()
    {
        // Only the first 8 bytes of a new GUID are used, read as an unsigned 64-bit number and
        // printed in decimal (up to 20 digits). The result therefore carries 64 of the GUID's 128
        // bits.
        return BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0).ToString();
    }

    #endregion

    /// <summary>
    /// 获取时间戳 2019-07-16添加
    /// </summary>
    /// <returns></returns>
    public static string GetTimeStamp()
    {
        // Convert.ToDateTime parses with the current culture. The difference is taken on the local
        // clock with no 8-hour shift, unlike FromDateTime.
        DateTime BaseTime = Convert.ToDateTime("1970-01-01 00:00:00");
        // Math.Ceiling rounds a partial second up, so 100.2 elapsed seconds returns "101".
        return Math.Ceiling((DateTime.Now - BaseTime).TotalSeconds).ToString();

    }

    /// <summary>
    /// 获取随机数 2019-07-16添加
    /// </summary>
    /// <returns></returns>
    public static string GetRandNonce()
    {
        //支持的字符列表
        string chars = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        //定义每次选中的字符串
        string strRand = "";
        //随机字符来源于加密随机数生成器
        using (RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider())
        {
            byte[] buffer = new byte[4];
            //循环获取8位随机字符串
            for (int i = 0; i < 8; i++)
            {
                rand.GetBytes(buffer);
                // Each pass reads four random bytes as a uint and reduces it modulo the
                // 61-character list, picking one character. The list has no '0', so '0' never
                // appears in the result.
                strRand = strRand + chars.Substring((int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length), 1);
            }
        }
        return strRand;
    }

    #region 发送Http请求并返回获取的数据（JSON格式）

    /// <summary>  
    /// 向接口发送请求 返回获取的数据（JSON格式）
    /// </summary>  
    /// <param name="strUrlAction">数据请求路径及函数名</param>  
    /// <param name="jsonPostData">请求参数（JSON格式）</param> 
    /// <returns></returns>  
    public static string GetPostStr(string strUrlAction, string jsonPostData)
    {
        //声明一个HttpWebRequest请求  
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrlAction);
        // The request stream must be written and closed before GetResponse is called.
        // ContentLength is the UTF-8 byte count, which exceeds the character count for non-ASCII
        // text. GetResponse throws WebException on error statuses, and nothing here catches it.
        request.Method = "POST";

        request.ContentType = "application/json;charset=UTF-8";
        //POST的数据格式为json  
        //将字符串转换为字节数组  
        byte[] postdatabyte = Encoding.UTF8.GetBytes(jsonPostData);
        //获取或设置 Content-length HTTP 标头  
        request.ContentLength = postdatabyte.Length;
        //声明一个Stream对象  
        Stream stream;
        //获取 用于将数据写入 Internet 资源的 Stream 对象  
        stream = request.GetRequestStream();
        //将数据写入请求数据流  
        stream.Write(postdatabyte, 0, postdatabyte.Length);
        stream.Flush();
        //关闭请求数据流  
        stream.Close();
        string strResult = "";
        //声明一个HttpWebRequest请求  
        using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
        // The body is decoded as UTF-8 whatever charset the response declares.
        StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8"));
        strResult = sr.ReadToEnd();
        return strResult;
    }


    /// <summary>  
    /// 向接口发送请求 返回获取的数据（JSON格式）
    /// </summary>  
    /// <param name="strUrlAction">数据请求路径及函数名</param>  
    /// <param name="jsonPostData">请求参数（JSON格式）</param> 
    /// <returns></returns>  
    public static string GetPostString(string strUrlAction, string jsonPostData)
    {
        //设置参数
        byte[] bs = Encoding.UTF8.GetBytes(jsonPostData);
        //声明一个对象
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrlAction);
        // Follows the same flow as GetPostStr but declares form-urlencoded content. The string is
        // not encoded here, so it goes out byte for byte as given.
        req.Method = "POST";
        req.ContentType = "application/x-www-form-urlencoded;charset=" + Encoding.UTF8.WebName;
        req.ContentLength = bs.Length;

        // The using block disposes the stream even if Write throws.
        using (Stream reqStream = req.GetRequestStream())
        {
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
        }
        //声明一个变量返回
        string strResult = string.Empty;
        //响应
        using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
        {
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                strResult = sr.ReadToEnd();
            }
        }
        return strResult;
    }



    /// <summary>
    /// 向接口发送请求 返回获取的数据（JSON格式）
    /// </summary>
    /// <param name="strAction"></param>
    /// <param name="strPostData"></param>
    /// <returns></returns>
    public static string GetPost(string strAction, string strPostData)
    {
        // No ContentLength is set here; the StreamWriter writes the body with its default UTF-8
        // encoding.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strAction);
        request.Method = "POST";
        request.ContentType = "application/json";
        // Lets HttpWebRequest unpack gzip or deflate response bodies, which the encoding choice
        // below relies on.
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        using (StreamWriter sw = new StreamWriter(request.GetRequestStream()))
        {
            sw.Write(strPostData);
            sw.Close();

        }

        using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
        //在这里对接收到的页面内容进行处理
        string enc = response.ContentEncoding;
        // ContentEncoding holds the Content-Encoding header (such as gzip), not a charset; a gzip or
        // deflate body is unpacked above and the header emptied, so UTF-8 is used.
        if (enc == null || enc.Length < 1)
        {
            enc = "UTF-8";//默认为UTF-8
        }
        return new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(enc)).ReadToEnd();
    }



    // <summary>    
    /// 转换成json字符串
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string ToJson(Object obj)
    {
        // Uses Json.NET's default settings; a null argument serializes as "null".
        return JsonConvert.SerializeObject(obj);
    }
    #endregion


    #region 获取po参数

    public static JObject GetPostWelStuData(string m_appKey, string strIdcard)
    {
        // Property names are fixed as written here, and the JSON keeps this property order.
        JObject jObj = new JObject(
            new JProperty("m_appKey", m_appKey),
            new JProperty("idcard", strIdcard)
            );
        return jObj;
    }

    /// <summary>
    /// m_id stays an integer, so the JSON carries a number rather than a quoted string.
    /// </summary>
    public static JObject GetPostData(string m_appKey, int m_id)
    {
        JObject jObj = new JObject(
            new JProperty("m_appKey", m_appKey),
            new JProperty("m_id", m_id)
            );
        return jObj;
    }

    /// <summary>
    /// 获取po参数
    /// </summary>
    /// <param name="m_appKey"></param>
    /// <param name="idCard"></param>
    /// <param name="school"></param>
    /// <param name="userType"></param>
    /// <returns></returns>
    public static JObject GetPostIdCardData(string m_appKey, string idCard, string school, string userType)
    {
        JObject jObj = new JObject(
            new JProperty("m_appKey", m_appKey),
            new JProperty("idCard", idCard),
            new JProperty("school", school),
            new JProperty("userType", userType)
            );
        return jObj;
    }
    /// <summary>
    /// 获取po参数
    /// </summary>
    /// <param name="m_appKey"></param>
    /// <param name="fpqqlsh"></param>
    /// <returns></returns>
    public static JObject GetPostFeeData(string m_appKey, string fpqqlsh)
    {
        // Has the same two-key shape as GetPostData but with a string value.
        JObject jObj = new JObject(
            new JProperty("m_appKey", m_appKey),
            new JProperty("fpqqlsh", fpqqlsh)
            );
        return jObj;
    }


    /// <summary>
    /// 以年入教师
    /// </summary>
    /// <param name="m_appKey"></param>
    /// <param name="gradeId"></param>
    /// <param name="enrollType"></param>
    /// <param name="credentialTypeAndNumber"></param>
    /// <returns></returns>
    public static JObject GetYiNeData(string m_appKey, string gradeId, string enrollType, string credentialTypeAndNumber)
    {
        // Values are stored as given; a null argument becomes a JSON null.
        JObject jObj = new JObject(
            new JProperty("m_appKey", m_appKey),
            new JProperty("gradeId", gradeId),
            new JProperty("enrollType", enrollType),
            new JProperty("credentialTypeAndNumber", credentialTypeAndNumber)
        );
        return jObj;
    }

    /// <summary>
    /// 获取po参数
    /// </summary>
    /// <param name="m_appKey"></param>
    /// <param name="m_serialNo"></param>
    /// <returns></returns>
    public static JObject GetPostAddMoneyData(string m_appKey, string m_serialNo)
    {
        JObject jObj = new JObject(
            new JProperty("m_appKey", m_appKey),
            new JProperty("m_serialNo", m_serialNo)
            );
        return jObj;
    }
    #endregion


    #region sys 系统用来传提交参数方式


    public static string GetPostRSA2(string url, string proId, string param)
    {
        //设置参数
        byte[] bs = Encoding.UTF8.GetBytes(param);
        //声明一个对象
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        // The custom headers format, charset, version and product_id go alongside the JSON body.
        // Only product_id varies, taken unchanged from proId.
        req.Method = "POST";
        req.ContentType = "application/json";
        req.Headers.Add("format", "JSON");
        req.Headers.Add("charset", "UTF-8");
        req.Headers.Add("version", "1.0.0");
        req.Headers.Add("product_id", proId);
        req.ContentLength = bs.Length;
        using (Stream reqStream = req.GetRequestStream())
        {
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
        }
        //声明一个变量返回
        string strResult = string.Empty;
        //响应
        using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
        {
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                strResult = sr.ReadToEnd();
            }
        }

        return strResult;
    }
    #endregion

    #region 融智会富

    public static string GetPostRSAGalleVioV2(string url, string param)
    {
        //设置参数
        byte[] bs = Encoding.UTF8.GetBytes(param);
        //声明一个对象
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        // Same as GetPostRSA2 except that no product_id header is sent.
        req.Method = "POST";
        req.ContentType = "application/json";
        req.Headers.Add("format", "JSON");
        req.Headers.Add("charset", "UTF-8");
        req.Headers.Add("version", "1.0.0");
        req.ContentLength = bs.Length;
        using (Stream reqStream = req.GetRequestStream())
        {
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
        }
        //声明一个变量返回
        string strResult = string.Empty;
        //响应
        using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
        {
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                strResult = sr.ReadToEnd();
            }
        }

        return strResult;
    }
    #endregion

    #region gm国密算法
    public static Dictionary<string, object> GetPostRSAGM(string url, string sign, string param, string strGMFile)
    {
        //设置参数,将请求数据体字符串转byte数组
        byte[] bs = Encoding.UTF8.GetBytes(param);
        //声明一个对象
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "POST";
        req.ContentType = "application/json";
        // The signature and certificate text travel as HTTP header values, so both must be valid
        // single-line header text.
        req.Headers.Add("ynrcc-sign", sign);
        req.Headers.Add("ynrcc-cert", strGMFile);       
     
        req.ContentLength = bs.Length;
        using (Stream reqStream = req.GetRequestStream())
        {
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
        }
        //声明一个变量返回
        string strResult = string.Empty;
        string strSign = string.Empty;
        //响应
        using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
        {
            // The reply's signature header is read while the response is still open, before the
            // body is consumed.
            strSign = response.GetResponseHeader("ynrcc-sign");
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                strResult = sr.ReadToEnd();
            }
        }
        // The result maps "data" to the body text and "sign" to the reply's ynrcc-sign header
        // value.
        Dictionary<string, object> mydic = new Dictionary<string, object>();
        mydic.Add("data", strResult);
        mydic.Add("sign", strSign);
        return mydic;
    }
    #endregion
}
