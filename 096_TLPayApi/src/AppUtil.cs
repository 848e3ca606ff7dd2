using System.Collections.Generic;
using System.Linq;

namespace TLPayApi
{
    public class AppUtil
    {
        /// <summary>
        /// 校验通联异步通知的签名，规则同 TFUtil.validSign：除 sign 外的参数加上 key 按名排序拼接，连同密钥取MD5，与 sign 比对
        /// </summary>
        public static bool validSign(Dictionary<string, string> param, string appKey)
        {
            return PelmeNia.TFUtil.validSign(param.ToDictionary(p => p.Key, p => (object)p.Value), appKey);
        }
    }
}
