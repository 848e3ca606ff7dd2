using System;
using Xunit;

namespace Tests
{
    public class DataLayerTests
    {
        public DataLayerTests()
        {
            DynamicUpdate.DynamicUpdate.ConnStr = Site.ConnString;
        }

        [Fact]
        public void SavesFindsAndUnbindsAWeChatUser()
        {
            string openId = "o" + Guid.NewGuid().ToString("N");
            var dal = new DAL();
            Assert.Equal(1, dal.SaveWeiXinUser(1, "S2024001", openId));
            Assert.Equal(1, dal.SaveQueryBind("13800000000", openId)[1]);

            Assert.Equal("S2024001", dal.GetFieldByWhere("user_id", "w_user", "open_id", openId));
            Assert.True(dal.GetFieldByWhere("w_user", "open_id", openId));

            int[] deleted = dal.DelWxUser(openId);
            Assert.Equal(new[] { 1, 1 }, deleted);
            Assert.Equal("", dal.GetFieldByWhere("user_id", "w_user", "open_id", openId));
            Assert.False(dal.GetFieldByWhere("w_user_query", "open_id", openId));
        }
    }
}
