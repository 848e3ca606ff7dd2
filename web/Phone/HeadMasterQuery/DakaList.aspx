<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_HeadMasterQuery_DakaList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>考勤记录</h1>
<p>学生 <%= strStudentName %> 班主任 <%= strTeacherName %></p>
<p><a href="AddStuDaka.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;zcid=<%= HttpUtility.UrlEncode(strFtablename) %>&amp;teacher=<%= HttpUtility.UrlEncode(strTeacherName) %>">添加考勤</a></p>
<table>
<% foreach (System.Data.DataRow r in new DAL().GetStuDakaData(strFtablename, 1, 20).Rows) { %>
<tr><td><%: r["MC"] %></td><td><%: (Model.Enum.IsType)Convert.ToInt32(r["IsType"]) %></td><td><%: r["StartDate"] %> 至 <%: r["EndDate"] %></td><td><%: r["Remark"] %></td><td><%: (Model.Enum.LeaveStatus)Convert.ToInt32(r["LeaveStatus"]) %></td><td><%: r["Creator"] %> <%: r["AttendanceDate"] %></td></tr>
<% } %>
</table>
<% if (!string.IsNullOrWhiteSpace(strTeacherName)) { %>
<h2>本月打卡</h2>
<table>
<% foreach (System.Data.DataRow r in new DAL().QueryDaKa(strTeacherName, 1, 20).Rows) { %>
<tr><td><%: r["操作员姓名"] %></td><td><%: r["考勤时间"] %></td><td><%: r["考勤结果"] %></td><td><%: r["事由备注"] %></td></tr>
<% } %>
</table>
<% } %>
</asp:Content>
