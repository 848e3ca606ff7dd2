/*
 * Drives the site's bank notify pages with payment notices built and signed the way each bank's
 * scheme does, then checks both the page's answer and what the database holds afterwards. Each
 * test seeds a fee order or meal-card top-up through Site and posts a notice altered after
 * signing, which must leave the row waiting. It then posts the intact notice, which must mark the
 * row paid with the bank's serial, and in most tests a repeat. RsaSign, Md5 and Linked rebuild
 * each bank's signed text and signature. OrderState and TopUpState read rows back as one
 * pipe-joined string, so a single assert checks several columns. WhileSerialsCantBeKept renames a
 * table around a post so that the repeat's serial can't be stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;
using Xunit;

namespace Tests
{
    /// <summary>The banks' payment notices, signed as each bank signs them, against the notify pages.</summary>
    public class NotifyTests
    {
        /// <summary>
        /// Prefix plus the first 12 of the 32 lower-case hex digits of a fresh Guid, so rows from
        /// different tests and runs don't collide in the shared database; NewId("CCB") gives "CCB"
        /// followed by twelve hex digits.
        /// </summary>
        private static string NewId(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>A fee order waiting for payment; gives its receipt id.</summary>
        private static int NewOrder(string order, decimal fee)
        {
            // FCHECKERID is left to the database, and AssertWaiting expects it back as the waiting
            // marker; the returned ID is the receipt id that AssertPaidAndBilled looks for inside
            // the invoice number.
            return Convert.ToInt32(Site.Scalar("insert into SCHOOL_SKFREE (MARKETBH, ITEMBH, FDEBITTOTAL) values (@p0, 'S2024001', @p1) returning ID", order, fee));
        }

        /// <summary>
        /// FMONEY is left null, and TopUpState expects it to stay so until a notice credits the
        /// card, so the credited amount comes from the notice alone.
        /// </summary>
        private static void NewTopUp(string order)
        {
            Site.Exec("insert into SCHOOL_MEALCARD (MARKETBH, ITEMBH) values (@p0, 'S2024001')", order);
        }

        /// <summary>FCHECKERID|REZF_LSH|FPIAOHAO of an order ('-' for null).</summary>
        private static string OrderState(string order)
        {
            // Nulls become '-' so three columns compare as one string: a waiting order reads as
            // its marker then "|-|-", and a paid one as "-|serial|invoice".
            return (string)Site.Scalar("select coalesce(FCHECKERID, '-') || '|' || coalesce(REZF_LSH, '-') || '|' || coalesce(FPIAOHAO, '-') from SCHOOL_SKFREE where MARKETBH = @p0", order);
        }

        private static void AssertWaiting(string order)
        {
            // Waiting means the checker column still holds the marker, and neither a serial nor an
            // invoice number has been stored.
            Assert.Equal("待支付|-|-", OrderState(order));
        }

        /// <summary>Paid with the bank's serial, and the e-invoice number of its receipt stored.</summary>
        private static void AssertPaidAndBilled(string order, int id, string serial)
        {
            // Only the head of the invoice column is compared, up to its comma; the number is FP
            // plus the receipt id padded to eight digits, so id 42 gives FP00000042.
            Assert.StartsWith("-|" + serial + "|FP" + id.ToString("D8") + ",", OrderState(order));
        }

        private static string TopUpState(string order)
        {
            // FMONEY is cast to text so both branches of coalesce are text; a card credited with
            // 50 reads back as -|50.00|serial.
            return (string)Site.Scalar("select coalesce(FCHECKERID, '-') || '|' || coalesce(FMONEY::text, '-') || '|' || coalesce(REZF_LSH, '-') from SCHOOL_MEALCARD where MARKETBH = @p0", order);
        }

        private static string Post(string path, HttpContent content)
        {
            // Blocks on Result and returns the body whatever the status code, so the tests compare
            // each page's own answer text, such as fail or 200.
            return Site.Browser().PostAsync(path, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>A post made while the database can't take the serial of a paid order that could not be marked
        /// (w_order_query out of reach): a repeated notice then can't be recorded and must be answered as a failure.</summary>
        private static string WhileSerialsCantBeKept(Func<string> post)
        {
            // While the table is renamed, any statement against w_order_query fails. The finally
            // renames it back even if the post throws; otherwise every later test that uses the
            // table would fail.
            Site.Exec("alter table w_order_query rename to w_order_query_away");
            try { return post(); }
            finally { Site.Exec("alter table w_order_query_away rename to w_order_query"); }
        }

        /// <summary>How often the e-invoice stand-in has been asked to invoice receipt 0, the id SuccReturn gives for an
        /// order it did not mark paid.</summary>
        private static int InvoicesOfNoReceipt()
        {
            // Counts the zeros in the JSON array of receipt ids the local test host has been asked
            // to invoice. Taken before and after a repeat, equal counts show that the repeat sent
            // no request for receipt 0.
            return JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8081/test/invoice/asked").Result).Count(id => (int)id == 0);
        }

        private static string PostForm(string path, Dictionary<string, string> form)
        {
            return Post(path, new FormUrlEncodedContent(form));
        }

        private static string PostJson(string path, object body)
        {
            // A Dictionary serializes as a flat JSON object of its entries, the body shape the Ccb
            // and SBPay notify pages are posted here.
            return Post(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        }

        /// <summary>An RSA signature with the bank's stand-in private key (stubs/keys/bank.key).</summary>
        private static byte[] RsaSign(string bank, string algorithm, string data)
        {
            // The bank name picks the key file, so "ccb" reads ccb.key; the file holds a Base64
            // DER private key, which PrivateKeyFactory parses.
            string key = File.ReadAllText(Path.Combine(Site.Root, "../stubs/keys", bank + ".key")).Trim();
            // algorithm is a BouncyCastle signer name, such as SHA256withRSA or SHA1withRSA, and
            // chooses the digest the bank signs with.
            var signer = SignerUtilities.GetSigner(algorithm);
            signer.Init(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(key)));
            // The text is hashed as UTF-8, which matters for the non-ASCII values some notices
            // carry, such as respMsg.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return signer.GenerateSignature();
        }

        /// <summary>Checks a Base64 SHA256withRSA signature with a public key, as a bank checks the site's.</summary>
        internal static bool RsaVerify(string publicKey, string data, string sign)
        {
            // The reverse of RsaSign: the data is hashed as UTF-8 and the Base64 signature is
            // decoded, so the caller must pass exactly the text that was signed.
            var verifier = SignerUtilities.GetSigner("SHA256withRSA");
            verifier.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)));
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            verifier.BlockUpdate(bytes, 0, bytes.Length);
            return verifier.VerifySignature(Convert.FromBase64String(sign));
        }

        private static string Md5(string text)
        {
            // Lower-case hex of the MD5, always 32 characters; callers upper-case it where a
            // bank's scheme wants that.
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>The fields sorted by name, joined as k=v&amp;k=v.</summary>
        private static string Linked(Dictionary<string, string> fields)
        {
            // An ordinal sort puts upper-case names before lower-case ones, so "Txnamt" sorts
            // before "app_id", as a byte-wise sort would. Empty values are kept as "k=" entries.
            return string.Join("&", fields.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value));
        }

        private static Dictionary<string, string> CcbNotice(string order, string amount, string serial)
        {
            // The signature covers the five fields before Sign_Inf is added, so Sign_Inf is never
            // part of its own signed text; Ordr_Amt and Txnamt carry the same amount.
            var notice = new Dictionary<string, string> { { "Main_Ordr_No", order }, { "Ordr_Amt", amount }, { "Ordr_Stcd", "2" }, { "Py_Trn_No", serial }, { "Txnamt", amount } };
            notice["Sign_Inf"] = Convert.ToBase64String(RsaSign("ccb", "SHA256withRSA", Linked(notice)));
            return notice;
        }

        /// <summary>
        /// The order page and the card page must each refuse a notice whose serial was changed
        /// after signing, leaving the order waiting, and then accept the intact notice.
        /// </summary>
        [Theory]
        [InlineData("/DORRIVIO/Ccb/notify.aspx")]
        [InlineData("/DORRIVIO/Ccb/cardNotify.aspx")]
        public void CcbNoticeMarksTheOrderPaid(string page)
        {
            string order = NewId("CCB");
            int id = NewOrder(order, 12.50m);

            var tampered = CcbNotice(order, "12.50", "PY" + order);
            // Changing a signed field breaks the signature, so the page answers 01 and must leave
            // the order untouched.
            tampered["Py_Trn_No"] = "OTHER";
            Assert.Equal("{\"Svc_Rsp_St\":\"01\"}", PostJson(page, tampered));
            AssertWaiting(order);

            Assert.Equal("{\"Svc_Rsp_St\":\"00\"}", PostJson(page, CcbNotice(order, "12.50", "PY" + order)));
            AssertPaidAndBilled(order, id, "PY" + order);
        }

        [Fact]
        public void OrderNoticeLeavesAnUnequalAmountUnpaidAndKeepsTheSerialOfARepeat()
        {
            string order = NewId("CCB");
            int id = NewOrder(order, 12.50m);

            // Well signed but for another amount: acknowledged, not paid.
            Assert.Equal("{\"Svc_Rsp_St\":\"00\"}", PostJson("/DORRIVIO/Ccb/notify.aspx", CcbNotice(order, "12.49", "PY" + order)));
            // A wrong amount still gets 00 here, unlike the bad signature above, so only the
            // database shows that the notice was not taken.
            AssertWaiting(order);

            Assert.Equal("{\"Svc_Rsp_St\":\"00\"}", PostJson("/DORRIVIO/Ccb/notify.aspx", CcbNotice(order, "12.50", "PY" + order)));
            AssertPaidAndBilled(order, id, "PY" + order);

            // The order can't be marked paid twice: the second payment's serial is kept for the finance staff.
            Assert.Equal("{\"Svc_Rsp_St\":\"00\"}", PostJson("/DORRIVIO/Ccb/notify.aspx", CcbNotice(order, "12.50", "PY2" + order)));
            // wxOrderId holds the second serial, and the check below shows that the order kept its
            // first serial and invoice.
            Assert.Equal("PY2" + order, (string)Site.Scalar("select wxOrderId from w_order_query where orderId = @p0", order));
            AssertPaidAndBilled(order, id, "PY" + order);
        }

        private static Dictionary<string, string> CdBankNotice(string order, string amountFen, string serial)
        {
            // amountFen is the amount in hundredths: the 30.00 order below is sent as 3000. The
            // SHA1withRSA signature goes as lower-case hex without dashes rather than Base64.
            var notice = new Dictionary<string, string> { { "respCode", "0000" }, { "respMsg", "成功" }, { "txnOrderId", order }, { "respTxnSsn", serial }, { "settleAmt", amountFen } };
            notice["signAture"] = BitConverter.ToString(RsaSign("cdbank", "SHA1withRSA", Linked(notice))).Replace("-", "").ToLower();
            return notice;
        }

        [Fact]
        public void ChengduBankNoticeMarksTheOrderPaid()
        {
            string order = NewId("CD");
            int id = NewOrder(order, 30m);

            var tampered = CdBankNotice(order, "3000", "CDS" + order);
            tampered["respTxnSsn"] = "OTHER";
            // Each of three broken forms (a changed serial, no signAture, a non-hex signAture)
            // must be answered fail without touching the order.
            Assert.Equal("fail", PostForm("/DORRIVIO/Bank/cd_notify_url.aspx", tampered));
            // No signature, or one that is not hex, is refused the same way.
            tampered.Remove("signAture");
            Assert.Equal("fail", PostForm("/DORRIVIO/Bank/cd_notify_url.aspx", tampered));
            tampered["signAture"] = "not-hex";
            Assert.Equal("fail", PostForm("/DORRIVIO/Bank/cd_notify_url.aspx", tampered));
            AssertWaiting(order);

            Assert.Equal("200", PostForm("/DORRIVIO/Bank/cd_notify_url.aspx", CdBankNotice(order, "3000", "CDS" + order)));
            AssertPaidAndBilled(order, id, "CDS" + order);
            // With w_order_query away, a repeat carrying a new serial can't be recorded, so the
            // page answers fail.
            Assert.Equal("fail", WhileSerialsCantBeKept(() => PostForm("/DORRIVIO/Bank/cd_notify_url.aspx", CdBankNotice(order, "3000", "CDS2" + order))));
            // A repeat is acknowledged; the order it could not mark is not invoiced.
            int bogus = InvoicesOfNoReceipt();
            Assert.Equal("200", PostForm("/DORRIVIO/Bank/cd_notify_url.aspx", CdBankNotice(order, "3000", "CDS3" + order)));
            Assert.Equal(bogus, InvoicesOfNoReceipt());
        }

        [Fact]
        public void ChengduBankTopUpNoticeCreditsTheMealCard()
        {
            string order = NewId("CDM");
            NewTopUp(order);

            var tampered = CdBankNotice(order, "5000", "CDS" + order);
            // Raising settleAmt tenfold after signing must fail and leave the card uncredited.
            tampered["settleAmt"] = "50000";
            Assert.Equal("fail", PostForm("/DORRIVIO/Bank/cd_addmoney_notify_url.aspx", tampered));
            Assert.Equal("待支付|-|-", TopUpState(order));

            Assert.Equal("200", PostForm("/DORRIVIO/Bank/cd_addmoney_notify_url.aspx", CdBankNotice(order, "5000", "CDS" + order)));
            // 5000 hundredths credits 50.00, and the notice's serial is stored beside it.
            Assert.Equal("-|50.00|CDS" + order, TopUpState(order));
            Assert.Equal("fail", WhileSerialsCantBeKept(() => PostForm("/DORRIVIO/Bank/cd_addmoney_notify_url.aspx", CdBankNotice(order, "5000", "CDS2" + order))));
        }

        /// <summary>
        /// The path is part of ICBC's signed text, so it must match the page that is posted to.
        /// </summary>
        private const string IcbcNotifyPath = "/DORRIVIO/ICBC/sc_notify.aspx";

        /// <summary>ICBC's callback: signed over the notify path, "?" and the fields but sign, sorted by name, with
        /// SHA256 (sign_type RSA2) or SHA1 (RSA).</summary>
        private static Dictionary<string, string> IcbcNotice(string biz, string signType = "RSA2")
        {
            var notice = new Dictionary<string, string> { { "from", "icbc-api" }, { "api", "/cardbusiness/epayh5/ui/consumption/V1" }, { "app_id", Site.Setting("icbc_appId") },
                { "charset", "UTF-8" }, { "format", "json" }, { "sign_type", signType }, { "timestamp", "2024-09-01 08:00:00" }, { "biz_content", biz } };
            // The signed text is the path, "?", then the Linked fields without sign. sign_type
            // "RSA" selects SHA1withRSA; any other value selects SHA256withRSA.
            notice["sign"] = Convert.ToBase64String(RsaSign("icbc", signType == "RSA" ? "SHA1withRSA" : "SHA256withRSA", IcbcNotifyPath + "?" + Linked(notice)));
            return notice;
        }

        /// <summary>The answer's response_biz_content, after checking the site's signature of it as ICBC does.</summary>
        private static JToken IcbcAnswer(string answer)
        {
            // The signed text is cut from the raw answer, between the opening brace and ,"sign":",
            // so the check sees the exact bytes the site signed. This works only while the signed
            // fields precede sign.
            string signed = answer.Substring(1, answer.IndexOf(",\"sign\":\"") - 1);
            var json = JObject.Parse(answer);
            // The whole answer is the assert's message, so a failed check shows the body.
            Assert.True(RsaVerify(File.ReadAllText(Path.Combine(Site.Root, "../stubs/keys/icbc_merchant.pub")).Trim(), signed, (string)json["sign"]), answer);
            Assert.Equal("RSA2", (string)json["sign_type"]);
            return json["response_biz_content"];
        }

        [Fact]
        public void IcbcNoticeCreditsATopUpAndMarksAFeeOrderPaid()
        {
            string order = NewId("IC");
            NewTopUp(order);
            string msgId = NewId("M");
            // biz_content is a JSON string carried inside a form field; total_amt 2500 is in
            // hundredths, that is 25.00.
            var notice = IcbcNotice(JsonConvert.SerializeObject(new { return_code = "0", return_msg = "交易成功", msg_id = msgId, out_trade_no = order, order_id = "ICBC" + order, total_amt = "2500", pay_time = "20240901080000" }));

            // A copy with 2500 replaced by 250000 in biz_content leaves the signature stale. Any
            // non-zero return_code counts as refusal, but the answer must still be properly
            // signed.
            var tampered = new Dictionary<string, string>(notice) { ["biz_content"] = notice["biz_content"].Replace("2500", "250000") };
            Assert.NotEqual(0, (int)IcbcAnswer(PostForm(IcbcNotifyPath, tampered))["return_code"]);
            Assert.Equal("待支付|-|-", TopUpState(order));

            var answer = IcbcAnswer(PostForm(IcbcNotifyPath, notice));
            Assert.Equal(0, (int)answer["return_code"]);
            Assert.Equal(msgId, (string)answer["msg_id"]);
            Assert.Equal("-|25.00|ICBC" + order, TopUpState(order));
            // A repeat while serials can't be kept must get return_code -1, in an answer that is
            // still signed.
            Assert.Equal(-1, (int)IcbcAnswer(WhileSerialsCantBeKept(() => PostForm(IcbcNotifyPath, notice)))["return_code"]);

            // a fee order sent with the same notify address, in a notice signed with SHA1
            string fee = NewId("IF");
            NewOrder(fee, 25m);
            var feeNotice = IcbcNotice(JsonConvert.SerializeObject(new { return_code = "0", return_msg = "交易成功", msg_id = msgId, out_trade_no = fee, order_id = "ICBC" + fee, total_amt = "2500", pay_time = "20240901080000" }), "RSA");
            Assert.Equal(0, (int)IcbcAnswer(PostForm(IcbcNotifyPath, feeNotice))["return_code"]);
            // The fee order gets the serial but its invoice column stays empty, hence the trailing
            // "|-".
            Assert.Equal("-|ICBC" + fee + "|-", OrderState(fee));
        }

        [Fact]
        public void SbPayNoticeMarksTheOrderPaid()
        {
            string order = NewId("SB");
            int id = NewOrder(order, 8m);
            // Signed over the fields in the bank's order, then the key.
            var notice = new Dictionary<string, string> { { "return_code", "01" }, { "return_msg", "success" }, { "result_code", "01" }, { "pay_type", "010" }, { "user_id", "u1" },
                { "merchant_name", "school" }, { "merchant_no", "m1" }, { "terminal_id", "t1" }, { "terminal_trace", order }, { "terminal_time", "20240101120000" },
                { "total_fee", "800" }, { "end_time", "20240101120100" }, { "out_trade_no", "SBT" + order }, { "channel_trade_no", "CH" + order }, { "attach", "" } };
            // Unlike Linked, the fields go in the order written above, each followed by "&", and
            // "access_token=" plus the key is appended. The empty attach therefore contributes
            // "attach=&".
            notice["key_sign"] = Md5(string.Concat(notice.Select(f => f.Key + "=" + f.Value + "&")) + "access_token=" + Site.Setting("sb_appkey"));

            // total_fee 1 instead of 800 no longer matches the signature, so the page refuses the
            // notice.
            var tampered = new Dictionary<string, string>(notice) { ["total_fee"] = "1" };
            Assert.Contains("验签失败", PostJson("/DORRIVIO/SBPay/notify.aspx", tampered));
            AssertWaiting(order);

            Assert.Equal("{\"return_code\":\"01\",\"return_msg\":\"success\"}", PostJson("/DORRIVIO/SBPay/notify.aspx", notice));
            AssertPaidAndBilled(order, id, "CH" + order);
            // A repeat while serials can't be kept must be answered with return_code 02.
            Assert.StartsWith("{\"return_code\":\"02\"", WhileSerialsCantBeKept(() => PostJson("/DORRIVIO/SBPay/notify.aspx", notice)));
        }

        [Fact]
        public void TongLianNoticeMarksTheOrderPaid()
        {
            string order = NewId("TL");
            int id = NewOrder(order, 20m);
            string key = Site.Setting("tl_appkey");
            var notice = new Dictionary<string, string> { { "trxstatus", "0000" }, { "cusorderid", order }, { "chnltrxid", "TLC" + order }, { "trxamt", "2000" }, { "signtype", "MD5" } };
            // 收银宝 signs the non-empty fields and key=<appkey>, sorted by name, as k=v&k=v, nothing appended.
            string sign = Md5(Linked(new Dictionary<string, string>(notice) { ["key"] = key })).ToUpper();
            // acct is added empty after signing, so the page must skip empty fields when it
            // rebuilds the signed text.
            notice["acct"] = "";

            // A changed trxamt with the original sign gets fail, while a notice with no sign at
            // all gets error instead.
            Assert.Equal("fail", PostForm("/DORRIVIO/TongLian/notify.aspx", new Dictionary<string, string>(notice) { ["trxamt"] = "1", ["sign"] = sign }));
            Assert.Equal("error", PostForm("/DORRIVIO/TongLian/notify.aspx", notice));
            AssertWaiting(order);

            Assert.Equal("success", PostForm("/DORRIVIO/TongLian/notify.aspx", new Dictionary<string, string>(notice) { ["sign"] = sign }));
            AssertPaidAndBilled(order, id, "TLC" + order);
            // A repeat while serials can't be kept must be answered fail.
            Assert.Equal("fail", WhileSerialsCantBeKept(() => PostForm("/DORRIVIO/TongLian/notify.aspx", new Dictionary<string, string>(notice) { ["sign"] = sign })));
        }

        [Fact]
        public void PelmeNiaNoticeMarksTheOrderPaid()
        {
            string order = NewId("TF");
            int id = NewOrder(order, 13m);
            // Paid amount plus discount make the order's total.
            var notice = new Dictionary<string, string> { { "retcode", "0" }, { "trade_state", "0" }, { "out_trade_no", order }, { "bank_transno", "TFB" + order }, { "total_fee", "12.34" }, { "discount", "0.66" } };
            // MD5 of the Linked fields with the key appended directly, with no separator, left in
            // lower case.
            string sign = Md5(Linked(notice) + Site.Setting("tf_appkey"));

            // A discount of 10.66 makes 12.34 + 10.66 = 23.00 instead of the order's 13, and the
            // signature no longer matches either.
            Assert.Equal("fail", PostForm("/DORRIVIO/PelmeNia/notify.aspx", new Dictionary<string, string>(notice) { ["discount"] = "10.66", ["sign"] = sign }));
            AssertWaiting(order);

            // sign_type is sent but was not signed, so the page must leave it out when verifying;
            // the repeats below omit it.
            Assert.Equal("success", PostForm("/DORRIVIO/PelmeNia/notify.aspx", new Dictionary<string, string>(notice) { ["sign_type"] = "MD5", ["sign"] = sign }));
            AssertPaidAndBilled(order, id, "TFB" + order);
            Assert.Equal("fail", WhileSerialsCantBeKept(() => PostForm("/DORRIVIO/PelmeNia/notify.aspx", new Dictionary<string, string>(notice) { ["sign"] = sign })));
            // Count taken before the repeat; an unchanged count afterwards shows that receipt 0
            // was not sent for invoicing.
            int bogus = InvoicesOfNoReceipt();
            Assert.Equal("success", PostForm("/DORRIVIO/PelmeNia/notify.aspx", new Dictionary<string, string>(notice) { ["sign"] = sign }));
            Assert.Equal(bogus, InvoicesOfNoReceipt());
        }

        [Fact]
        public void GalleVioNoticeMarksTheOrderPaidAndRecordsTheSplit()
        {
            string order = NewId("GV");
            int id = NewOrder(order, 15m);
            string account = NewId("H");
            // The line's ITEMMC equals GD_DICT's MC, and the dictionary's BH equals the account
            // named in the notice's split, which links the payment to the three rates.
            Site.Exec("insert into SCHOOL_SKFREEENTRY (PARID, ITEMMC, FTYPE) values (@p0, @p1, '学杂费')", id, "学费" + account);
            Site.Exec("insert into GD_DICT (LB, BH, MC, FMONEY1, FMONEY2, FMONEY3) values ('银行分账ID', @p0, @p1, 0.006, 0.001, 0.002)", account, "学费" + account);
            string data = JsonConvert.SerializeObject(new
            {
                notify_type = 1, trans_stat = "S", req_seq_id = order, out_trans_id = "GVT" + order, trans_amt = "15.00",
                acct_split_bunch = new { acct_infos = new[] { new { gallevio_id = account, div_amt = "15.00" } } }
            });
            // Only resp_data is signed, as the exact JSON text serialized above; the other form
            // fields are not covered.
            var notice = new Dictionary<string, string> { { "resp_code", "00000000" }, { "resp_desc", "成功" }, { "resp_data", data },
                { "sign", Convert.ToBase64String(RsaSign("gallevio", "SHA256withRSA", data)) } };

            // Replacing 15.00 with 1.00 changes both trans_amt and div_amt, which breaks the
            // signature.
            Assert.Equal("fail", PostForm("/DORRIVIO/GalleVio/notify.aspx", new Dictionary<string, string>(notice) { ["resp_data"] = data.Replace("15.00", "1.00") }));
            AssertWaiting(order);

            // Success is answered with RECV_ORD_ID_ followed by the order number.
            Assert.Equal("RECV_ORD_ID_" + order, PostForm("/DORRIVIO/GalleVio/notify.aspx", notice));
            AssertPaidAndBilled(order, id, "GVT" + order);
            Assert.Equal("15.00", Site.Scalar("select StuPayFee::text from Prorate where OrderCode = @p0", order));
            // A repeat while serials can't be kept must get fail. The split below follows from the
            // rates: 15.00 × 0.006 = 0.09 and 15.00 − 0.09 = 14.91 for the school, 15.00 × 0.002 =
            // 0.03, and 15.00 × 0.001 = 0.015, stored as 0.02.
            Assert.Equal("fail", WhileSerialsCantBeKept(() => PostForm("/DORRIVIO/GalleVio/notify.aspx", notice)));
            // The school keeps the account's amount less its rate; each party's fee is the amount at its rate.
            Assert.Equal("15.00|0.09|14.91|0.03|0.02", Site.Scalar("select AccountAmount || '|' || SchServiceFee || '|' || SchChargeFee || '|' || ByServiceFee || '|' || PartnerServiceFee from ProrateRecord where OrderCode = @p0 and AccountCode = @p1", order, account));
        }
    }
}
