<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Recharge_AddMoney" MasterPageFile="~/MasterPageWechat.master" %>
<%@ Register Src="~/Phone/UC/PayType.ascx" TagPrefix="uc" TagName="PayType" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>一卡通充值</h1>
<p><%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>身份证号：<%: strIdCard %> 学校：<%: strSchoolId %></p>
<input type="hidden" id="sysType" value="<%= strSysType %>" />
<form method="post" action="../StudentPay/PayOrder.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">
<input type="hidden" name="pt" value="1" />
<% if (IsInputMoney == "1") { %><p><label>充值金额 <input name="money" /></label></p><% } %>
<uc:PayType ID="PayType" runat="server" />
<!-- #include virtual="~/Phone/UC/Banks.inc" -->
<p><button type="submit">充值</button></p>
</form>
<p><a href="QueryAddMoneyList.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">充值记录</a></p>
</asp:Content>
