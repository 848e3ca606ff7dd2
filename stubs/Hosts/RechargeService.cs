// Stand-in for the meal-card recharge service (jj_interfaceUrl + /JXT/Recharge): credits the card of a paid
// top-up, named by its serial.
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public static class RechargeService
    {
        [Route("/JXT/Recharge")]
        public static Reply Recharge(Call call)
        {
            JObject request = JObject.Parse(call.Body);
            string serialNo = (string)request["m_serialNo"];
            if (string.IsNullOrEmpty((string)request["m_appKey"]) || string.IsNullOrEmpty(serialNo))
                return Reply.Json(new { code = 1, msg = "流水号不存在", data = (object)null });
            return Reply.Json(new { code = 0, msg = "充值成功", data = new { serialNo } });
        }
    }
}
