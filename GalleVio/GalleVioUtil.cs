/*
 * Returns a new dictionary with the entries sorted by key, or null for a null or empty input.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalleVio
{
    public class GalleVioUtil
    {
        public static Dictionary<string, object> ParamFilterOrderBy(Dictionary<string, object> dic)
        {
            if (dic == null || dic.Count == 0)
            {
                return null;
            }

            dic = dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            return dic;
        }


    }
}
