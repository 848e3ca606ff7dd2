namespace CcbBank
{
    /// <summary>
    /// 分组汇总结果：键和金额
    /// </summary>
    public class c<TKey, TNum>
    {
        public TKey Key { get; set; }
        public TNum Num { get; set; }

        public c(TKey key, TNum num)
        {
            Key = key;
            Num = num;
        }
    }
}
