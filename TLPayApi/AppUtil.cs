/*
 * Checks a notification's signature by adding the merchant key as a field and comparing the
 * notification's sign, ignoring case, with the value from PelmeNia.TFUtil.signParam.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TLPayApi
{
    public class AppUtil
    {
        /// <summary>
        /// 校验通联收银宝异步通知的签名：除 sign 外的非空参数加上 key=商户密钥，按参数名排序，以 k=v&amp;k=v 拼接后取MD5，与 sign 比对（不分大小写）
        /// </summary>
        public static bool validSign(Dictionary<string, string> param, string appKey)
        {
            Dictionary<string, object> fields = param.ToDictionary(p => p.Key, p => (object)p.Value);
            // Setting by index replaces any key field that came in the notification with the
            // configured key.
            fields["key"] = appKey;
            // Without a sign entry the && stops here and gives false, so signParam is not called.
            return param.ContainsKey("sign") && PelmeNia.TFUtil.signParam(fields, "").Equals(param["sign"], StringComparison.OrdinalIgnoreCase);
        }
    }
}
