<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_TermList" MasterPageFile="~/MasterPageWechat.master" %>
<%@ Register Src="~/Phone/UC/PayType.ascx" TagPrefix="uc" TagName="PayType" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>按学期缴费</h1>
<p>注册号：<%: strZcID %></p>
<input type="hidden" id="sysType" value="<%= strSysType %>" />
<input type="hidden" id="isPayByInfo" value="<%= IsPayByInfo %>" />
<form method="post" action="PayOrder.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">
<input type="hidden" name="pt" value="2" />
<ul class="terms">
<% if (strZcID != "") foreach (System.Data.DataRow r in new DAL().GetTermSelect(strZcID).Tables[0].Rows) { %>
<li><label><input type="radio" name="term" value="<%: r["MARKETID"] %>" /> <%: r["MARKETID"] %> 待缴 <%: r["FOWE"] %></label><% if (IsPayByInfo == "1") { %><a href="PayFeeList.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;term=<%= HttpUtility.UrlEncode(r["MARKETID"].ToString()) %>">按明细缴费</a><% } %></li>
<% } %>
</ul>
<uc:PayType ID="PayType" runat="server" />
<!-- #include virtual="~/Phone/UC/Banks.inc" -->
<p><button type="submit">按学期缴费</button></p>
</form>
<p><a href="<%: strQRcodeUrl %>">分享缴费二维码</a></p>
</asp:Content>
