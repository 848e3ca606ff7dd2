<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Recharge_QueryAddMoneyList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>充值记录</h1>
<p><%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>注册号：<%: strFtablename %> 学期：<%: strTerm %></p>
<ul>
<% foreach (System.Data.DataRow r in new DAL().GetAddMoneyPayFeeList(strFtablename).Rows) { %><li><%: r["MARKETBH"] %> <%: r["FDATE"] %> <%: r["FMONEY"] %></li>
<% } %></ul>
</asp:Content>
