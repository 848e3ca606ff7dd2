<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_MyList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>学生列表</h1>
<p>当前学生：<%: strStuId %></p>
<ul>
<% foreach (string id in new DAL().GetFieldByWhere("user_ids", "w_user", "open_id", strOpenID).Split(',')) { if (id == "") continue; %><li><%: id %> <%: new DAL().GetFieldByWhere("MC", "VIEW_SCHOOLwx_STUQUERY", "FTABLENAME", id) %>
<% if (id != strStuId) { %><form method="post" action="DelStu.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>"><input type="hidden" name="stu" value="<%: id %>" /><button type="submit">移除</button></form><% } %></li>
<% } %></ul>
<p><a href="AddStu.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">添加学生</a></p>
</asp:Content>
