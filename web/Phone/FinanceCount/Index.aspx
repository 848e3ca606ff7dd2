<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_FinanceCount_Index" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>财务处统计</h1>
<p>工号 <%= strMobile %> 姓名 <%= strSTUFF_NAME %></p>
<% string sel = Request.QueryString["sel"] ?? "", term = Request.QueryString["term"] ?? ""; %>
<form action="Index.aspx" method="get">
<input type="hidden" name="oi" value="<%: Request.QueryString["oi"] %>" />
<p><select name="sel"><% foreach (System.Data.DataRow r in new DAL().GetChargeSelList().Tables[0].Rows) { %><option value="<%: r["QUERYFLAG"] %>"<%= r["QUERYFLAG"].ToString() == sel ? " selected" : "" %>><%: r["COLUMNALIAS"] %></option><% } %></select>
期间 <select name="term"><% foreach (System.Data.DataRow r in new DAL().GetTermSelList().Tables[0].Rows) { %><option<%= r["MARKETID"].ToString() == term ? " selected" : "" %>><%: r["MARKETID"] %></option><% } %></select> <button>查询</button></p>
</form>
<table>
<% if (sel != "") foreach (System.Data.DataRow r in new DAL().GetFinanceQuery(sel, term).Rows) { %>
<tr><td><%: r["项目"] %></td><td><%: r["人数"] %></td><td><%: r["金额"] %></td></tr>
<% } %>
</table>
</asp:Content>
