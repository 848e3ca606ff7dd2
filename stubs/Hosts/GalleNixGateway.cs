// Stand-in for the GalleNix (CalbeZo) bank gateway at gallenix_interfaceUrl: the order query (QueryTrxState).
// The request's body is checked against its SM2 signature (header ynrcc-sign) with the merchant's public key;
// the answer is signed with the bank's private key in the same header. Hex keys and DER hex signatures.
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;

namespace Hosts
{
    public static class GalleNixGateway
    {
        private static readonly X9ECParameters Curve = GMNamedCurves.GetByName("sm2p256v1");
        private static readonly ECDomainParameters Domain = new ECDomainParameters(Curve.Curve, Curve.G, Curve.N, Curve.H);

        [Route("/gallenix/gateway")]
        public static Reply Gateway(Call call)
        {
            JObject request = (JObject)JObject.Parse(call.Body)["request"];
            JObject response;
            if (!Verify(call.Body, call.Request.Headers["ynrcc-sign"]))
                response = new JObject { ["respCode"] = "9001", ["respMsg"] = "验签失败" };
            else if ((string)request["service"] != "QueryTrxState")
                response = new JObject { ["respCode"] = "9002", ["respMsg"] = "不支持的服务" };
            else
            {
                // result_code 01 paid; total_fee in fen, as the test gave it when it marked the order paid
                string order = (string)request["tradeNo"];
                bool paid = Program.IsPaid(order);
                response = new JObject
                {
                    ["respCode"] = "0000", ["result_code"] = paid ? "01" : "02", ["terminal_trace"] = order,
                    ["channel_trade_no"] = paid ? "SN" + order : "", ["total_fee"] = paid ? Program.PaidFee(order) : ""
                };
            }
            string data = new JObject { ["response"] = response }.ToString(Newtonsoft.Json.Formatting.None);
            var reply = Reply.Json(data);
            reply.Headers["ynrcc-sign"] = Sign(data);
            return reply;
        }

        private static bool Verify(string data, string sign)
        {
            var key = new ECPublicKeyParameters(Curve.Curve.DecodePoint(Hex.Decode(Program.Key("gallenix_merchant.pub"))), Domain);
            return sign != null && Signer(false, key, data).VerifySignature(Hex.Decode(sign));
        }

        private static string Sign(string data)
        {
            var key = new ECPrivateKeyParameters(new BigInteger(Program.Key("gallenix_bank.key"), 16), Domain);
            return Hex.ToHexString(Signer(true, key, data).GenerateSignature());
        }

        private static ISigner Signer(bool forSigning, ICipherParameters key, string data)
        {
            var signer = new SM2Signer();
            signer.Init(forSigning, key);
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return signer;
        }
    }
}
