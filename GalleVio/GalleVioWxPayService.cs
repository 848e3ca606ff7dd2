/*
 * Calls two remote endpoints with signed JSON. AddTerminalDevice registers terminal devices and
 * returns the bound terminal list; openAliPayApi submits an activation request and returns its
 * success code. Both read keys, URLs and ids through GalleVioCore.GetValue, choose the merchant
 * id, serialize a data payload, sign it through RsaUtils.sign, wrap it in an envelope and post it
 * through UtilHelper. They then check the response code, verify the returned data with the public
 * key and throw NoLogException on any failure, logging each step through GalleVioCore.LogResult.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utility;

namespace GalleVio
{
    public class GalleVioWxPayService
    {
        /// <summary>
        /// Returns add_ter_info_list from a successful reply. It throws NoLogException when
        /// resp_code is not 10000, when verification fails or when the list is empty, and a reply
        /// missing a top-level key raises KeyNotFoundException from the lookups below.
        /// </summary>
        public List<Add_ter_info_listData> AddTerminalDevice(string strOrderID, string strFeeNameFlag)
        {
            GalleVioCore.LogResult("strOrderID:" + strOrderID);
            GalleVioCore.LogResult("strFeeNameFlag:" + strFeeNameFlag);

            string strPrivateKey = GalleVioCore.GetValue("gallevio_private_key");//私钥
            string strPublicKey = GalleVioCore.GetValue("gallevio_public_key");//公钥
            string strInterfaceUrl = GalleVioCore.GetValue("gallevio_ifAddTerminalDeviceUrl");//报备接口地址
            string strSysId = GalleVioCore.GetValue("gallevio_sysId");
            string strPayGalleVioID = GalleVioCore.GetValue("gallevio_merId");
            string strGalleVioProId = GalleVioCore.GetValue("gallevio_proId");
            string UseSecondMain = GalleVioCore.GetValue("IsUseSecondMain");
            string SecondMerId = GalleVioCore.GetValue("gallevio_second_merId");
            // Uses the second merchant only when both flags are "0"; any other value keeps
            // gallevio_merId.
            if (UseSecondMain == "0" && strFeeNameFlag == "0")
            {
                strPayGalleVioID = SecondMerId;
            }

            #region 加签
            // SortedDictionary serializes its keys in comparer order, here gallevio_id,
            // product_id, req_date, req_seq_id, and the signature is computed over exactly that
            // JSON text.
            SortedDictionary<String, object> sParaTemp = new SortedDictionary<String, object>();
            sParaTemp.Add("req_seq_id", strOrderID);
            string strReqDate = DateTime.Now.ToString("yyyyMMdd");
            sParaTemp.Add("req_date", strReqDate);
            sParaTemp.Add("gallevio_id", strPayGalleVioID);
            sParaTemp.Add("product_id", strGalleVioProId);

            string strJsonData = JsonConvert.SerializeObject(sParaTemp);
            GalleVioCore.LogResult("strJsonData报备加签前data：" + strJsonData);

            string strSign = RsaUtils.sign(strPrivateKey, strJsonData, "SHA256");

            // data carries the signed JSON as a string, so it is sent escaped inside the envelope,
            // character for character as it was signed.
            SortedDictionary<String, string> sParaTemp2 = new SortedDictionary<String, string>();
            sParaTemp2.Add("data", strJsonData);
            sParaTemp2.Add("sign", strSign);
            sParaTemp2.Add("sys_id", strSysId);
            sParaTemp2.Add("sign_type", "RSA2");

            string strSendData = (sParaTemp2.Count != 0) ? JsonConvert.SerializeObject(sParaTemp2) : "";//将sign放入请求报文中
            GalleVioCore.LogResult("strJsonData报备参数：" + strSendData);

            // The product id goes to the post helper as its own argument instead of into the
            // envelope, unlike in openAliPayApi.
            string bodyRST2 = UtilHelper.GetPostRSA2(strInterfaceUrl, strGalleVioProId, strSendData);
            GalleVioCore.LogResult("报备报文返回：" + bodyRST2);

            #endregion

            Dictionary<string, object> objBodyZJ = (Dictionary<string, object>)JsonConvert.DeserializeObject(bodyRST2, typeof(Dictionary<string, object>));

            string strData = objBodyZJ["data"].ToString();
            string strDataSign = objBodyZJ["sign"].ToString();
            string strDataRespCode = objBodyZJ["resp_code"].ToString();
            string strDataRespDesc = objBodyZJ["resp_desc"].ToString();

            GalleVioCore.LogResult("strData报备成功前返回参数：" + strData);
            GalleVioCore.LogResult("strData报备成功前返回签名：" + strDataSign);

            // Success is read from the top-level resp_code here, whereas openAliPayApi reads
            // resp_code inside data and expects 90000000.
            if (strDataRespCode == "10000")
            {
                // The signature is checked against the raw data string before that string is
                // parsed, so the list is only read from verified text.
                bool verifyResult = RsaUtils.verfySign(strPublicKey, strDataSign, strData, "SHA256", "UTF-8");
                if (verifyResult)
                {
                    // ToString turns the list value back into JSON text, which is then bound to
                    // typed items; a missing add_ter_info_list key throws KeyNotFoundException.
                    string strRetInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(strData)["add_ter_info_list"].ToString();
                    List<Add_ter_info_listData> objAddTer_info_listData = new List<Add_ter_info_listData>();
                    objAddTer_info_listData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Add_ter_info_listData>>(strRetInfo);
                    if (objAddTer_info_listData.Count > 0)
                    {
                        return objAddTer_info_listData;
                    }
                    else
                    {
                        throw new NoLogException("报备终端号不能为空");
                    }
                }
                else
                {
                    throw new NoLogException("验签失败");
                }
            }
            else
            {
                throw new NoLogException(strDataRespDesc);
            }
        }

        /// <summary>
        /// Returns 90000000, the only code it accepts; every other outcome throws NoLogException.
        /// </summary>
        public string openAliPayApi(string strOrderID, string strFeeNameFlag)
        {
            GalleVioCore.LogResult("strOrderID:" + strOrderID);
            GalleVioCore.LogResult("strFeeNameFlag:" + strFeeNameFlag);

            string strPrivateKey = GalleVioCore.GetValue("gallevio_private_key");//私钥
            string strPublicKey = GalleVioCore.GetValue("gallevio_public_key");//公钥
            string strInterfaceUrl = GalleVioCore.GetValue("gallevio_ifOpenAliPayUrl");//开通支付宝接口地址
            string strSysId = GalleVioCore.GetValue("gallevio_sysId");
            string strPayGalleVioID = GalleVioCore.GetValue("gallevio_merId");//汇付ID-线上记账验证
            string strGalleVioProId = GalleVioCore.GetValue("gallevio_proId");
            string UseSecondMain = GalleVioCore.GetValue("IsUseSecondMain");
            string SecondMerId = GalleVioCore.GetValue("gallevio_second_merId");
            if (UseSecondMain == "0" && strFeeNameFlag == "0")
            {
                strPayGalleVioID = SecondMerId;
            }

            #region 开通支付宝加签
            Dictionary<string, object> alParaTemp = new Dictionary<string, object>();
            alParaTemp.Add("gallevio_id", strPayGalleVioID);
            alParaTemp.Add("out_fee_flag", "2");
            string strReqDate = DateTime.Now.ToString("yyyyMMdd");
            alParaTemp.Add("req_date", strReqDate);
            alParaTemp.Add("req_seq_id", strOrderID);
            alParaTemp.Add("upper_gallevio_id", strSysId);
            // Fixed scene settings; indirect_level is sent as an empty string, since nothing on
            // this path removes empty values.
            Dictionary<string, string> scene_info = new Dictionary<string, string>()
            {
               {"pay_scene","1" },
               {"fee_rate","0.38" },
               {"mcc","2016042200000148" },
               {"pay_channel_id","JQF00001" },
               {"indirect_level","" }
            };
            string ali_conf_list = JsonConvert.SerializeObject(scene_info, Newtonsoft.Json.Formatting.None);
            // Brackets around the serialized object give a one-element JSON array such as
            // [{"pay_scene":"1",...}]. It is stored as a string value, so it appears escaped
            // inside data rather than as a nested array.
            alParaTemp.Add("ali_conf_list", "[" + ali_conf_list + "]");


            // With six entries the helper cannot return null here. Keys come out as ali_conf_list,
            // gallevio_id, out_fee_flag, req_date, req_seq_id, upper_gallevio_id, and that order
            // is fixed into the signed JSON.
            Dictionary<string, object> sParaTemp = GalleVioUtil.ParamFilterOrderBy(alParaTemp);

            string strJsonData = JsonConvert.SerializeObject(sParaTemp);
            GalleVioCore.LogResult("strJsonData开通支付宝加签前：" + strJsonData);

            string strSign = RsaUtils.sign(strPrivateKey, strJsonData, "SHA256");
            SortedDictionary<String, object> sParaTemp2 = new SortedDictionary<String, object>();
            // Here data is the dictionary itself, so it serializes as a nested object. The
            // signature covers the separate serialization strJsonData, so both serializations of
            // sParaTemp must yield the same text for the signature to match what is sent.
            sParaTemp2.Add("data", sParaTemp);
            sParaTemp2.Add("sign", strSign);
            sParaTemp2.Add("sys_id", strSysId);
            sParaTemp2.Add("product_id", strGalleVioProId);

            string strSendData = (sParaTemp2.Count != 0) ? JsonConvert.SerializeObject(sParaTemp2) : "";//将sign放入请求报文中
            GalleVioCore.LogResult("strJsonData开通支付宝加签后：" + strSendData);
            #endregion

            GalleVioCore.LogResult("strInterfaceUrl开通支付宝接口地址：" + strInterfaceUrl);

            string bodyRST = UtilHelper.GetPostRSAGalleVioV2(strInterfaceUrl, strSendData);
            GalleVioCore.LogResult("开通支付宝返回报文：" + bodyRST);
            Dictionary<string, object> objBodyZJ = (Dictionary<string, object>)JsonConvert.DeserializeObject(bodyRST, typeof(Dictionary<string, object>));

            string strData = objBodyZJ["data"].ToString();
            string strDataSign = objBodyZJ["sign"].ToString();

            // resp_code and resp_desc are read from inside data, so data is parsed before
            // verification; a missing key throws KeyNotFoundException.
            Dictionary<string, object> objDataZJ = (Dictionary<string, object>)JsonConvert.DeserializeObject(strData, typeof(Dictionary<string, object>));
            string strDataRespCode = objDataZJ["resp_code"].ToString();
            string strDataRespDesc = objDataZJ["resp_desc"].ToString();
            GalleVioCore.LogResult("strData开通支付宝成功前返回参数：" + strData);
            GalleVioCore.LogResult("strDataSign开通支付宝成功前返回签名：" + strDataSign);
            if (strDataRespCode == "90000000")
            {
                bool verifyResult = RsaUtils.verfySign(strPublicKey, strDataSign, strData, "SHA256", "UTF-8");
                if (verifyResult)
                {
                    GalleVioCore.LogResult("resp_code开通支付宝申请成功返回参数：" + strDataRespCode);
                    GalleVioCore.LogResult("resp_desc开通支付宝申请成功返回参数：" + strDataRespDesc);
                    return strDataRespCode;
                }
                else
                {
                    throw new NoLogException("验签失败");
                }
            }
            else
            {
                throw new NoLogException(strDataRespDesc);
            }
        }
    }
}
