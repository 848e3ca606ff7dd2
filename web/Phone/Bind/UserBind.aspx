<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Bind_UserBind" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>绑定学生</h1>
<% string query = HttpUtility.HtmlAttributeEncode(Request.Url.Query); %>
<form method="post" action="SaveBind.aspx<%= query %>">
<p><label>身份 <select name="userType"><option value="1">学生</option><option value="2">班主任</option><option value="3">收费处</option><option value="4">财务处</option><option value="5">校领导</option></select></label></p>
<p><label><%= CardId %> <input name="cardId" /></label></p>
<p><label><%= Mobile %> <input name="mobile" /></label></p>
<% if (strIsVaildCode == "1") { %><p><label>验证码 <input name="vaildCode" /></label> <button formaction="SendSMS.aspx<%= query %>">获取验证码</button></p><% } %>
<p><button>绑定</button></p>
</form>
<% if (strIsUseUserAgreement == "1") { %><p><a href="UserAgreement.aspx">用户协议</a></p><% } %>
<% if (strIsUseQueryPlanFee == "0") { %><p><a href="../ProjectFee/<%= strAddPlanFeePageUrl %>?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">补充应收</a></p><% } %>
</asp:Content>
