/*
 * Declares the JSON shapes for an order query. OrderQueryModel has the same sign_type, sign,
 * sys_id and data keys that AddTerminalDevice builds for its request envelope. RetOrderQuery
 * mirrors the reply envelope, with data kept as raw JSON text, and RetOrderQueryData holds the
 * parsed contents of that text.
 */
using Newtonsoft.Json;
using System;

namespace GalleVio
{
    public class OrderQueryModel
    {
        public string sign_type { get; set; }
        /// <summary>
        /// The signature covers the exact data string, so data must be sent unchanged after
        /// signing.
        /// </summary>
        public string sign { get; set; }
        public string sys_id { get; set; }
        public string data { get; set; }
    }
    public class RetOrderQuery
    {
        public string data { get; set; }
        public string resp_code { get; set; }
        public string resp_desc { get; set; }
        public string sign { get; set; }
    }

    /// <summary>
    /// The attribute matters only to runtime serializers that honour it. Amounts such as trans_amt
    /// and ref_amt are strings, and fee_flag, the only int, reads as 0 when absent.
    /// </summary>
    [Serializable]
    public class RetOrderQueryData
    {
        public string acct_date { get; set; }
        public Acct_split_bunch acct_split_bunch { get; set; }
        public string acct_stat { get; set; }
        public string bagent_id { get; set; }
        public string bank_code { get; set; }
        public string bank_message { get; set; }
        public string end_time { get; set; }
        public string fee_amt { get; set; }
        public int fee_flag { get; set; }
        public string fq_mer_discount_flag { get; set; }
        public string hf_seq_id { get; set; }
        public string gallevio_id { get; set; }
        public string is_delay_acct { get; set; }
        public string is_div { get; set; }
        public string mer_name { get; set; }
        public string mer_ord_id { get; set; }
        public string mypaytsf_discount { get; set; }
        public string org_resp_code { get; set; }
        public string org_resp_desc { get; set; }
        public string out_trans_id { get; set; }
        public string party_order_id { get; set; }
        public string product_id { get; set; }
        public string ref_amt { get; set; }
        public string req_date { get; set; }
        public string req_seq_id { get; set; }
        public string settlement_amt { get; set; }
        public string sub_resp_code { get; set; }
        public string sub_resp_desc { get; set; }
        public string subsidy_stat { get; set; }
        public string trans_amt { get; set; }
        public string trans_stat { get; set; }
        public string trans_time { get; set; }
        public string trans_type { get; set; }
        public Wx_response wx_response { get; set; }
    }
}
