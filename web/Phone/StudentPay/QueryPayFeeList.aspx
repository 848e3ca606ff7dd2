<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_QueryPayFeeList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= QueryPayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>学期：<%: strTerm %></p>
<% System.Data.DataTable paid = new DAL().GetQueryPayFeeList(strFtablename, strTerm); %>
<h2><%= SchoolFee %></h2>
<ul>
<% foreach (System.Data.DataRow r in paid.Select("FTYPE is null or FTYPE <> '代收费'")) { %><li><%: r["MARKETID"] %> <%: r["ITEMMC"] %> <%: r["FMONEY"] %></li>
<% } %></ul>
<h2><%= AgencyCharge %></h2>
<ul>
<% foreach (System.Data.DataRow r in paid.Select("FTYPE = '代收费'")) { %><li><%: r["MARKETID"] %> <%: r["ITEMMC"] %> <%: r["FMONEY"] %></li>
<% } %></ul>
<h2><%= StuArrears %></h2>
<% if (IsUseOrderQuery == "0") { %><p><a href="../My/MyPayList.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;zcid=<%= HttpUtility.UrlEncode(strFtablename) %>&amp;ul=<%= HttpUtility.UrlEncode(strUrl) %>">订单查询</a></p><% } %>
<% if (strBackUrl != "") { %><p><a href="<%: strBackUrl %>">返回</a></p><% } %>
</asp:Content>
