/*
 * A generic pair holding a grouping key and its total, filled through the constructor.
 */
namespace CcbBank
{
    /// <summary>
    /// 分组汇总结果：键和金额
    /// </summary>
    public class GroupTotal<TKey, TNum>
    {
        public TKey Key { get; set; }
        public TNum Num { get; set; }

        public GroupTotal(TKey key, TNum num)
        {
            Key = key;
            Num = num;
        }
    }
}
