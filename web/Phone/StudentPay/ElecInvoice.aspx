<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_ElecInvoice" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<% string back = HttpUtility.UrlEncode(Request.RawUrl); %>
<h1><%= ElectronicQueryTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<ul>
<% if (strIsUseYonYonElecInvoice == "0") { %><li><a href="ElecInvoiceQuery.aspx?surl=<%= back %>">发票查询</a></li><% } %>
<% if (strIsUseBoSiElecInvoice == "0") { %><li><a href="FElecInvoiceQuery.aspx?surl=<%= back %>">发票查询（财政）</a></li><% } %>
</ul>
</asp:Content>
