<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_ElectronicBill" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= ReceiptBillTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<ul>
<% foreach (System.Data.DataRow r in new DAL().GetElectronicBillList(strFtablename).Rows) { %><li><a href="PayBillDownload.aspx?no=<%= r["ID"] %>&amp;oi=<%= HttpUtility.UrlEncode(strOpenID) %>"><%: r["MARKETBH"] %></a> <%: r["MARKETID"] %> <%: r["FDATE"] %> <%: r["FDEBITTOTAL"] %></li>
<% } %></ul>
<p><a class="weui-btn <%: IsDisTypeUse %>">领取票据</a></p>
</asp:Content>
