<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_QueryPayFeeList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= QueryPayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>学期：<%: strTerm %></p>
<h2><%= SchoolFee %></h2>
<h2><%= AgencyCharge %></h2>
<h2><%= StuArrears %></h2>
<% if (IsUseOrderQuery == "0") { %><p><a href="../My/MyPayList.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;zcid=<%= HttpUtility.UrlEncode(strFtablename) %>&amp;ul=<%= HttpUtility.UrlEncode(strUrl) %>">订单查询</a></p><% } %>
<% if (strBackUrl != "") { %><p><a href="<%: strBackUrl %>">返回</a></p><% } %>
</asp:Content>
