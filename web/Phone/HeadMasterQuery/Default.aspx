<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_HeadMasterQuery_Default" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>班主任 <%= strSTUFF_NAME %></h1>
<form action="../StudentPay/QueryPayFeeList.aspx" method="get">
<input type="hidden" name="oi" value="<%= strOpenID %>" /><input type="hidden" name="ul" value="<%= strUrl %>" />
<p>注册号 <input name="zcid" /> 期间 <input name="term" /> <button>缴费查询</button></p>
</form>
<% if (strIsHeadMasterDaKa == "0") { %>
<form action="DakaList.aspx" method="get">
<input type="hidden" name="oi" value="<%= strOpenID %>" /><input type="hidden" name="teacher" value="<%= strSTUFF_NAME %>" />
<p>注册号 <input name="zcid" /> <button>学生考勤</button></p>
</form>
<% } %>
</asp:Content>
