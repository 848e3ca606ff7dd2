/*
 * Exposes the tl_appkey setting, read afresh on each access; it is empty when unset.
 */
namespace TLPayApi
{
    public class AppConstants
    {
        /// <summary>
        /// 通联分配的商户密钥（配置项 tl_appkey）
        /// </summary>
        public static string APPKEY
        {
            get { return ConfigHelper.GetValue("tl_appkey"); }
        }
    }
}
