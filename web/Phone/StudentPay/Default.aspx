<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_Default" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<% string oi = HttpUtility.UrlEncode(strOpenID); %>
<h1><%= StuHomeTitle %></h1>
<p><%: strStudentName %></p>
<ul>
<% if (strIsPayFee == "1") { %><li><a href="PayFeeList.aspx?oi=<%= oi %>"><%= Pay %></a></li><% } %>
<% if (strIsQueryFee == "1") { %><li><a href="QueryPayFeeList.aspx?oi=<%= oi %>"><%= PayQuery %></a></li><% } %>
<% if (strIsUseBill == "0") { %><li><a href="ElectronicBill.aspx?oi=<%= oi %>"><%= ReceiptBill %></a></li><% } %>
<% if (IsUseElecInvoice == "0") { %><li><a href="ElecInvoice.aspx?oi=<%= oi %>"><%= ElectronicQuery %></a></li><% } %>
<li><a href="../My/Index.aspx?oi=<%= oi %>">我的</a></li>
</ul>
<input type="hidden" id="queryBindState" value="<%= strQueryBindState %>" />
<input type="hidden" id="isUseQueryPlanFee" value="<%= strIsUseQueryPlanFee %>" />
</asp:Content>
