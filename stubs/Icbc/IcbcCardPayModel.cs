// Stand-in for the ICBC open-platform SDK (sdk_cop.Model): the business content of a card pay order, sent as
// JSON with these field names.
namespace sdk_cop.Model
{
    public class IcbcCardPayModel
    {
        public string icbc_appid, order_date, order_id, amount, installment_times, cur_type, mer_id, mer_prtcl_no,
            mer_acct, merchant_info, language, goods_id, goods_num, carriage_amt, mer_hint, merURL, return_url,
            mer_var, auto_refer_sec, wallet_flag, external_app_id, cust_id, mobile, credit_type, notify_type,
            result_type, h5_flag, check_flag, cust_name, cust_cert_type, cust_cert_no, allocate_cardno,
            access_type, backup1, order_apd_inf, order_interval, back_shop_url;
    }
}
