<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_ElecInvoice" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<% string back = HttpUtility.UrlEncode(Request.RawUrl); %>
<h1><%= ElectronicQueryTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<ul>
<% if (strIsUseYonYonElecInvoice == "0") { %><li><a href="ElecInvoiceQuery.aspx?surl=<%= back %>">发票查询</a></li><% } %>
<% if (strIsUseBoSiElecInvoice == "0") { %><li><a href="FElecInvoiceQuery.aspx?surl=<%= back %>">发票查询（财政）</a></li><% } %>
</ul>
<ul>
<% foreach (System.Data.DataRow r in new DAL().GetElecInvoiceList("", strFtablename).Rows) { string scode = HttpUtility.UrlEncode(r["FPIAOHAO"].ToString()); %><li><%: r["FPIAOHAO"] %> <%: r["MARKETBH"] %> <%: r["FDATE"] %> <%: r["FDEBITTOTAL"] %>
<% if (strIsUseYonYonElecInvoice == "0") { %><a href="ElecInvoiceQuery.aspx?surl=<%= back %>&amp;scode=<%= scode %>">查询</a><% } %>
<% if (strIsUseBoSiElecInvoice == "0") { %><a href="FElecInvoiceQuery.aspx?surl=<%= back %>&amp;scode=<%= scode %>">查询（财政）</a><% } %></li>
<% } %></ul>
</asp:Content>
