<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_FinanceCount_Default" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>收费处统计</h1>
<p>工号 <%= strMobile %> 姓名 <%= strSTUFF_NAME %></p>
<% string beg = string.IsNullOrEmpty(Request.Form["begTime"]) ? strBegTime : Request.Form["begTime"], end = string.IsNullOrEmpty(Request.Form["endTime"]) ? strEndTime : Request.Form["endTime"]; %>
<form action="Default.aspx?oi=<%= HttpUtility.UrlEncode(Request.QueryString["oi"]) %>" method="post">
<p>日期 <input type="date" name="begTime" value="<%: beg %>" /> 至 <input type="date" name="endTime" value="<%: end %>" /> <button>统计</button></p>
</form>
<table>
<% foreach (System.Data.DataRow r in new DAL().GetFinanceCount(strMobile, beg, end).Rows) { %>
<tr><td><%: ((DateTime)r["日期"]).ToString("yyyy-MM-dd") %></td><td><%: r["笔数"] %></td><td><%: r["金额"] %></td></tr>
<% } %>
</table>
</asp:Content>
