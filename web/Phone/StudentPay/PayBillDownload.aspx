<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_PayBillDownload" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<% foreach (var bill in billList) { string file = bill.BillNo + "-" + bill.Num + ".jpg"; %>
<p><img src="/images/bill/<%= HttpUtility.UrlPathEncode(file) %>" alt="<%= HttpUtility.HtmlEncode(file) %>" /><br />
<a href="PayBillDownload.aspx?no=<%= HttpUtility.UrlEncode(Request.QueryString["no"]) %>&amp;t=<%= HttpUtility.UrlEncode(file) %>">下载</a></p>
<% } %>
</asp:Content>
