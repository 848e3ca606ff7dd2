/*
 * Wraps the current request's ASP.NET session: generic add and get by name, plus storing and
 * reading a logged-in user string under one fixed key. GetCurrentUser finds a value only after
 * LoginAdd has run earlier in the same session.
 */
using System.Web;
using System.Web.SessionState;

namespace Utility
{
    public class SessionUtil
    {

        /// <summary>
        /// LoginAdd and GetCurrentUser share this key.
        /// </summary>
        private static string UserSessionName = "SessionUtil_CurrentUser";


        /// <summary>
        /// 增加session项
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void Add(string name, object value)
        {
            // Session.Add overwrites an existing item of the same name. Add and Get need a live
            // HttpContext.Current.Session; only GetCurrentUser checks for one.
            HttpContext.Current.Session.Add(name, value);
        }

        /// <summary>
        /// 获取Session
        /// </summary>
        public static object Get(string name)
        {
           // Returns null when no item has that name.
           return HttpContext.Current.Session[name];
        }

        #region 用户登录信息

        public static void LoginAdd(string u) {

            HttpContext.Current.Session.Add(UserSessionName, u);
        }

        /// <summary>
        /// 获取当前用户
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUser() 
        {
            if (HttpContext.Current.Session != null)
            {
                object o = HttpContext.Current.Session[UserSessionName];
                if (o == null)
                {
                    return "";
                }

                // "as" yields null when the stored value is not a string, so the result can be "",
                // null or the user string.
                return o as string;

            }
            return "";
        }

        #endregion
    }
}
