<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_MyPayList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= QueryPayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<input type="hidden" id="isUseOrderQuery" value="<%= strIsUseOrderQuery %>" />
<input type="hidden" id="bsKey" value="<%= strOrderKey %>" />
<input type="hidden" id="refundClass" value="<%= strIsRefundUse %>" />
<input type="hidden" id="sh" value="<%: strStuAndHeadMaster %>" />
<ul>
<% foreach (System.Data.DataRow r in new DAL().GetPayInfoList(strFtablename).Rows) {
     string no = r["流水号"].ToString();
     string par = Newtonsoft.Json.JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, string> { { "oi", strOpenID },
         { "zcId", strFtablename }, { "orderId", no }, { "wxOrderId", new DAL().GetFieldByWhere("REZF_LSH", "SCHOOL_SKFREE", "MARKETBH", no) } }); %>
<li><%: no %> <%: r["交易时间"] %> <%: r["交易金额"] %> <%: r["FMEMO"] %> <%: r["FSTATE"] %>
<% if (strIsUseOrderQuery == "0") { %><a href="MyPayInfo.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;zcid=<%= HttpUtility.UrlEncode(strFtablename) %>&amp;orId=<%= HttpUtility.UrlEncode(no) %>">订单查询</a><% } %>
<% if (r["FSTATE"].ToString() == "交易成功") { %><a href="../StudentPay/PayBillDownload.aspx?no=<%= new DAL().GetFieldByWhere("ID", "SCHOOL_SKFREE", "MARKETBH", no) %>&amp;bsKey=<%= HttpUtility.UrlEncode(strOrderKey) %>">收据</a>
<a class="weui-btn <%: strIsRefundUse %>" href="Refund.aspx?par=<%= HttpUtility.UrlEncode(PubUnit.Util.EncodeBase64("utf-8", par)) %>">退费</a><% } %></li>
<% } %>
</ul>
<% if (strUrl != "") { %><p><a href="<%: strUrl %>">返回</a></p><% } %>
</asp:Content>
