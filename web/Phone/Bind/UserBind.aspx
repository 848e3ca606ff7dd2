<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Bind_UserBind" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>绑定学生</h1>
<p><label><%= CardId %> <input name="cardId" /></label></p>
<p><label><%= Mobile %> <input name="mobile" /></label></p>
<% if (strIsVaildCode == "1") { %><p><label>验证码 <input name="vaildCode" /></label></p><% } %>
<% if (strIsUseUserAgreement == "1") { %><p><a href="UserAgreement.aspx">用户协议</a></p><% } %>
<% if (strIsUseQueryPlanFee == "0") { %><p><a href="../ProjectFee/<%= strAddPlanFeePageUrl %>?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">补充应收</a></p><% } %>
</asp:Content>
