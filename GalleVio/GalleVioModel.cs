/*
 * Declares the plain JSON shapes bound with Newtonsoft.Json: a reply envelope whose data field
 * holds JSON text, the decoded payloads for payment replies, notifications and terminal
 * registration, and their nested split, risk and response sub-objects. No attribute renames any
 * member, so property names must match the JSON keys, which Newtonsoft matches case-insensitively
 * by default. A missing key leaves a string null, a nested object null and a number 0. Most
 * amounts are strings, while Trans_order_info binds them to double.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalleVio
{
    /// <summary>
    /// Keeping data as a string preserves the exact characters that a signature check, like the one
    /// in AddTerminalDevice, runs over; parsing and reserializing could change spacing or key
    /// order. Its data, resp_code, resp_desc and sign match the keys AddTerminalDevice reads from
    /// its reply.
    /// </summary>
    public class GalleVioModel
    {
        public string data { get; set; }
        public string resp_code { get; set; }
        public string resp_desc { get; set; }
        public string sign { get; set; }
        public string top_region_id { get; set; }
    }

    /// <summary>
    /// Bound from ReData.wx_response. It is distinct from Wx_response further down, which has other
    /// fields and is used by RetNotify and RetOrderQueryData, so the two are not interchangeable.
    /// </summary>
    public class WxResponse
    {
        public string pay_info { get; set; }
        public string result_code { get; set; }
        public string token_id { get; set; }
    }

    public class AlipayResponse
    {
        public string code { get; set; }
        public string pay_info { get; set; }
        public string sub_msg { get; set; }
    }

    /// <summary>
    /// Decoded payload of a payment reply. Every scalar is a string, including amounts such as
    /// trans_amt and settlement_amt, so callers must parse them. The two nested response objects
    /// stay null when their keys are absent.
    /// </summary>
    public class ReData
    {
        public string acct_id { get; set; }
        public string acct_stat { get; set; }
        public string bank_code { get; set; }
        public string bank_message { get; set; }
        public string hf_seq_id { get; set; }
        public string gallevio_id { get; set; }
        public string mer_ord_id { get; set; }
        public string mypaytsf_discount { get; set; }
        public string pay_info { get; set; }
        public string product_id { get; set; }
        public string req_date { get; set; }
        public string req_seq_id { get; set; }
        public string resp_code { get; set; }
        public string resp_desc { get; set; }
        public string settlement_amt { get; set; }
        public string sub_resp_code { get; set; }
        public string sub_resp_desc { get; set; }
        public string sys_id { get; set; }
        public string trade_type { get; set; }
        public string trans_amt { get; set; }
        public string trans_stat { get; set; }
        public WxResponse wx_response { get; set; }
        public AlipayResponse alipay_response { get; set; }
    }

    /// <summary>
    /// Holds an id and a div_amt, both strings, under the same names Acct_infosItem uses, but
    /// without its account and date fields.
    /// </summary>
    public class Pay_acct_infosItem
    {
        public string gallevio_id { get; set; }
        public string div_amt { get; set; }
    }

    /// <summary>
    /// One entry of Acct_split_bunch.acct_infos; div_amt is a string, so summing entries needs
    /// parsing first.
    /// </summary>
    public class Acct_infosItem
    {
        public string acct_date { get; set; }
        public string acct_id { get; set; }
        public string div_amt { get; set; }
        public string gallevio_id { get; set; }
    }

    /// <summary>
    /// Used by both RetNotify and RetOrderQueryData; acct_infos is null, not an empty list, when
    /// its key is missing.
    /// </summary>
    public class Acct_split_bunch
    {
        public List<Acct_infosItem> acct_infos { get; set; }
        public string fee_acct_date { get; set; }
        public string fee_acct_id { get; set; }
        public string fee_amt { get; set; }
        public string fee_gallevio_id { get; set; }
    }

    /// <summary>
    /// Bound from RetNotify.risk_check_info; client_ip is kept as plain text and is not parsed as
    /// an address.
    /// </summary>
    public class Risk_check_info
    {
        public string client_ip { get; set; }
    }

    /// <summary>
    /// Unlike the string-typed payloads, this type binds amounts to double, timestamps such as
    /// create_time to long and flags to int. A JSON value that cannot convert to these types makes
    /// the whole RetNotify deserialization throw, and an absent key reads as 0, which looks the
    /// same as a real zero.
    /// </summary>
    public class Trans_order_info
    {
        public string acct_fee_date { get; set; }
        /// <summary>
        /// Kept as the raw long number; nothing here converts it to a DateTime.
        /// </summary>
        public long acct_finish_time { get; set; }
        public string acct_id { get; set; }
        public string acct_stat { get; set; }
        public string acct_trans_date { get; set; }
        public string bagent_id { get; set; }
        public string bank_mer_id { get; set; }
        public string bank_mer_name { get; set; }
        public string bank_resp_code { get; set; }
        public string bank_resp_desc { get; set; }
        public string card_channel_type { get; set; }
        public string card_sign { get; set; }
        public string cash_req_date { get; set; }
        public string cash_resp_code { get; set; }
        public string cash_resp_desc { get; set; }
        public string cash_trans_id { get; set; }
        public string channel_code { get; set; }
        public long channel_finish_time { get; set; }
        public string channel_message { get; set; }
        public string channel_stat { get; set; }
        public string channel_type { get; set; }
        public string check_cash_flag { get; set; }
        public string close_trans_stat { get; set; }
        public long create_time { get; set; }
        public string creator { get; set; }
        public double credit_fee_amt { get; set; }
        public string credit_type { get; set; }
        public string db_unit { get; set; }
        public double debit_fee_amt { get; set; }
        public double double_limit_amt { get; set; }
        public string fee_acct_id { get; set; }
        public double fee_amt { get; set; }
        public int fee_flag { get; set; }
        public string fee_formula { get; set; }
        public string fee_gallevio_id { get; set; }
        public string fee_real_acct_id { get; set; }
        public string fee_real_cust_id { get; set; }
        public int fee_rec_type { get; set; }
        public string fee_source { get; set; }
        public string fee_split_type { get; set; }
        public string gate_id { get; set; }
        public string goods_desc { get; set; }
        public string hf_seq_id { get; set; }
        public string gallevio_id { get; set; }
        public string icc_data { get; set; }
        public long id { get; set; }
        public int is_acct_div { get; set; }
        public int is_acct_div_param { get; set; }
        public int is_delay_acct { get; set; }
        public int is_deleted { get; set; }
        public string is_route { get; set; }
        public string iss_inst_id { get; set; }
        public string maze_bg_date { get; set; }
        public string maze_bg_seq_id { get; set; }
        public string maze_pnr_dev_id { get; set; }
        public string maze_resp_code { get; set; }
        public string maze_resp_desc { get; set; }
        public string mcc { get; set; }
        public string mer_name { get; set; }
        public string mer_ord_id { get; set; }
        public string modifier { get; set; }
        public long modify_time { get; set; }
        /// <summary>
        /// mypaytsf_discount is double here but a string in ReData, RetNotify and
        /// RetOrderQueryData.
        /// </summary>
        public double mypaytsf_discount { get; set; }
        public double ord_amt { get; set; }
        public string ord_id { get; set; }
        public string org_acct_id { get; set; }
        public string org_auth_no { get; set; }
        public string org_gallevio_seq_id { get; set; }
        public string org_trans_date { get; set; }
        public string out_trans_id { get; set; }
        public string pa_mer_id { get; set; }
        public string party_order_id { get; set; }
        public string pay_channel { get; set; }
        public string pay_channel_id { get; set; }
        public string pay_scene { get; set; }
        public string pay_type { get; set; }
        public string product_id { get; set; }
        public string real_acct_id { get; set; }
        public string real_cust_id { get; set; }
        public string real_gate_id { get; set; }
        public double ref_amt { get; set; }
        public int ref_cnt { get; set; }
        public double ref_fee_amt { get; set; }
        public string region_id { get; set; }
        public string req_date { get; set; }
        public string req_seq_id { get; set; }
        public string route_region_id { get; set; }
        public double settle_amt { get; set; }
        public string settle_trans_stat { get; set; }
        public string sn_code { get; set; }
        public string source_region_id { get; set; }
        public double subsidy_amt { get; set; }
        public double subsidy_ref_amt { get; set; }
        public string subsidy_stat { get; set; }
        public string sys_id { get; set; }
        public string sys_trace_audit_num { get; set; }
        public int term_div_coupon_type { get; set; }
        public string trans_date { get; set; }
        public long trans_finish_time { get; set; }
        public string trans_notify_url { get; set; }
        public string trans_stat { get; set; }
        public string trans_type { get; set; }
        public string un_scene_info { get; set; }
        public double unconfirm_amt { get; set; }
        public double unconfirm_fee_amt { get; set; }
        public int version { get; set; }
    }

    public class Wx_response
    {
        public string bank_type { get; set; }
        public string openid { get; set; }
        public string sub_openid { get; set; }
    }

    /// <summary>
    /// Decoded notification payload. fee_flag and notify_type are int, while fee_rec_type and
    /// is_delay_acct are strings here but int in Trans_order_info, so the same key name can need
    /// different handling at each level.
    /// </summary>
    public class RetNotify
    {
        public string acct_date { get; set; }
        public string acct_id { get; set; }
        public Acct_split_bunch acct_split_bunch { get; set; }
        public string acct_stat { get; set; }
        public string bagent_id { get; set; }
        public string bank_code { get; set; }
        public string bank_message { get; set; }
        public string bank_order_no { get; set; }
        public string channel_type { get; set; }
        public string end_time { get; set; }
        /// <summary>
        /// fee_amount and fee_amt are separate JSON keys, and neither is derived from the other
        /// here.
        /// </summary>
        public string fee_amount { get; set; }
        public string fee_amt { get; set; }
        public int fee_flag { get; set; }
        public string fee_rec_type { get; set; }
        public string gate_id { get; set; }
        public string hf_seq_id { get; set; }
        public string gallevio_id { get; set; }
        public string is_delay_acct { get; set; }
        public string is_div { get; set; }
        public string mer_name { get; set; }
        public string mer_ord_id { get; set; }
        public string mypaytsf_discount { get; set; }
        public int notify_type { get; set; }
        public string org_auth_no { get; set; }
        public string org_gallevio_seq_id { get; set; }
        public string org_trans_date { get; set; }
        public string out_ord_id { get; set; }
        public string out_trans_id { get; set; }
        public string party_order_id { get; set; }
        public string pay_scene { get; set; }
        public string posp_seq_id { get; set; }
        public string product_id { get; set; }
        public string req_date { get; set; }
        public string req_seq_id { get; set; }
        public string resp_code { get; set; }
        public string resp_desc { get; set; }
        public Risk_check_info risk_check_info { get; set; }
        public string settlement_amt { get; set; }
        public string sub_resp_code { get; set; }
        public string sub_resp_desc { get; set; }
        public string subsidy_stat { get; set; }
        public string sys_id { get; set; }
        public string trade_type { get; set; }
        public string trans_amt { get; set; }
        public string trans_date { get; set; }
        public Trans_order_info trans_order_info { get; set; }
        public string trans_stat { get; set; }
        public string trans_time { get; set; }
        public string trans_type { get; set; }
        /// <summary>
        /// Binds a JSON array of strings.
        /// </summary>
        public List<string> ts_encash_detail { get; set; }
        public Wx_response wx_response { get; set; }
    }
    /// <summary>
    /// A single entry of Add_ter_info_listData.terminal_seq_info_list, with all three values as
    /// strings.
    /// </summary>
    public class Terminal_seq_info_list
    {
        public string pay_scene { get; set; }
        public string terminal_seq_id { get; set; }
        public string pay_way { get; set; }
    }

    /// <summary>
    /// Item type of the add_ter_info_list array that AddTerminalDevice deserializes and returns;
    /// that method throws when the list is empty, so its callers get at least one item.
    /// </summary>
    public class Add_ter_info_listData
    {
        public string bind_status { get; set; }
        public string device_id { get; set; }
        public string gallevio_id { get; set; }
        public List<Terminal_seq_info_list> terminal_seq_info_list { get; set; }
    }
}
