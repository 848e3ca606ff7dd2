<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_MyPayInfo" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= QueryPayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>订单号：<%: strOrderId %></p>
<ul>
<% foreach (System.Data.DataRow r in new DAL().GetPayInfo(strOrderId).Rows) { %><li><%: r["流水号"] %> <%: r["交易时间"] %> <%: r["交易金额"] %> <%: r["学生姓名"] %> <%: r["FMEMO"] %> <%: r["FSTATE"] %></li>
<% } %></ul>
</asp:Content>
