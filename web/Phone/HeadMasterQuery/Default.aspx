<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_HeadMasterQuery_Default" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>班主任 <%= strSTUFF_NAME %></h1>
<% string cls = Request.QueryString["cls"] ?? "", term = Request.QueryString["term"] ?? "", state = Request.QueryString["state"] ?? "0", search = Request.QueryString["search"] ?? "";
   int page = Math.Max(1, Convert.ToInt32(Request.QueryString["page"] ?? "1")); %>
<form action="Default.aspx" method="get">
<input type="hidden" name="oi" value="<%: strOpenID %>" />
<p>班级 <select name="cls"><% foreach (System.Data.DataRow r in new DAL().GetClassList(strSTUFF_NAME).Tables[0].Rows) { %><option<%= r["FCITY"].ToString() == cls ? " selected" : "" %>><%: r["FCITY"] %></option><% } %></select>
<% if (cls != "") { %>期间 <select name="term"><% foreach (System.Data.DataRow r in new DAL().GetTermList(cls).Tables[0].Rows) { %><option<%= r["MARKETID"].ToString() == term ? " selected" : "" %>><%: r["MARKETID"] %></option><% } %></select><% } %>
状态 <select name="state"><option value="0">全部</option><option value="1"<%= state == "1" ? " selected" : "" %>>已交</option><option value="2"<%= state == "2" ? " selected" : "" %>>未交</option></select>
姓名/注册号 <input name="search" value="<%: search %>" /> <button>班级查询</button></p>
</form>
<% if (term != "") { System.Data.DataTable students = new DAL().GetHeadMasterQuery(cls, term, Convert.ToInt32(state), search, page, 20, strSTUFF_NAME); %>
<table>
<% foreach (System.Data.DataRow r in students.Rows) { %>
<tr><td><a href="../StudentPay/QueryPayFeeList.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;zcid=<%= HttpUtility.UrlEncode(r["FTABLENAME"].ToString()) %>&amp;term=<%= HttpUtility.UrlEncode(term) %>&amp;ul=<%= HttpUtility.UrlEncode(strUrl) %>"><%: r["FTABLENAME"] %> <%: r["MC"] %></a></td><td><%: r["已交金额"] %></td><td><%: r["交费状态"] %></td></tr>
<% } %>
</table>
<% if (students.Rows.Count == 20) { %><p><a href="Default.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;cls=<%= HttpUtility.UrlEncode(cls) %>&amp;term=<%= HttpUtility.UrlEncode(term) %>&amp;state=<%= HttpUtility.UrlEncode(state) %>&amp;search=<%= HttpUtility.UrlEncode(search) %>&amp;page=<%= page + 1 %>">下一页</a></p><% } %>
<% } %>
<form action="../StudentPay/QueryPayFeeList.aspx" method="get">
<input type="hidden" name="oi" value="<%= strOpenID %>" /><input type="hidden" name="ul" value="<%= strUrl %>" />
<p>注册号 <input name="zcid" /> 期间 <input name="term" /> <button>缴费查询</button></p>
</form>
<% if (strIsHeadMasterDaKa == "0") { %>
<form action="DakaList.aspx" method="get">
<input type="hidden" name="oi" value="<%= strOpenID %>" /><input type="hidden" name="teacher" value="<%= strSTUFF_NAME %>" />
<p>注册号 <input name="zcid" /> <button>学生考勤</button></p>
</form>
<form action="SaveKaoQin.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>" method="post">
<p>事由 <input name="remark" /> <button>打卡</button></p>
</form>
<% } %>
</asp:Content>
