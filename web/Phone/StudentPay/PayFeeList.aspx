<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_PayFeeList" MasterPageFile="~/MasterPageWechat.master" %>
<%@ Register Src="~/Phone/UC/PayType.ascx" TagPrefix="uc" TagName="PayType" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= PayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<% if (strTerm != "") { %><p>学期：<%: strTerm %></p><% } %>
<% if (strIsFastPay != "") { %><p>交费状态：<%= strIsFastPay %></p><% } %>
<p>费用：<%= strFeeName %></p>
<input type="hidden" id="isAllFee" value="<%= strIsAllFee %>" />
<input type="hidden" id="sysType" value="<%= strSysType %>" />
<input type="hidden" id="tfIsProrateAccUse" value="<%= strTFIsProrateAccUse %>" />
<uc:PayType ID="PayType" runat="server" />
<!-- #include virtual="~/Phone/UC/Banks.inc" -->
<p><a href="<%: strQRcodeUrl %>">分享缴费二维码</a></p>
</asp:Content>
