<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Leader_Default" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>校领导查询</h1>
<p>工号 <%= strMobile %> 姓名 <%= strSTUFF_NAME %></p>
<% string sel = Request.QueryString["sel"] ?? ""; %>
<form action="Default.aspx" method="get">
<input type="hidden" name="oi" value="<%: Request.QueryString["oi"] %>" />
<p><select name="sel"><% foreach (System.Data.DataRow r in new DAL().GetSelList().Tables[0].Rows) { %><option<%= r["COLUMNALIAS"].ToString() == sel ? " selected" : "" %>><%: r["COLUMNALIAS"] %></option><% } %></select> <button>查询</button></p>
</form>
<table>
<% if (sel != "") foreach (System.Data.DataRow r in new DAL().GetLeaderQuery(strMobile, sel).Rows) { %>
<tr><td><%: r["项目"] %></td><td><%: r["人数"] %></td><td><%: r["金额"] %></td></tr>
<% } %>
</table>
</asp:Content>
