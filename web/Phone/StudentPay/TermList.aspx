<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_TermList" MasterPageFile="~/MasterPageWechat.master" %>
<%@ Register Src="~/Phone/UC/PayType.ascx" TagPrefix="uc" TagName="PayType" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>按学期缴费</h1>
<p>注册号：<%: strZcID %></p>
<input type="hidden" id="sysType" value="<%= strSysType %>" />
<input type="hidden" id="isPayByInfo" value="<%= IsPayByInfo %>" />
<uc:PayType ID="PayType" runat="server" />
<!-- #include virtual="~/Phone/UC/Banks.inc" -->
<p><a href="<%: strQRcodeUrl %>">分享缴费二维码</a></p>
</asp:Content>
