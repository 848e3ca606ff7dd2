<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_HeadMasterQuery_DakaList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>考勤记录</h1>
<p>学生 <%= strStudentName %> 班主任 <%= strTeacherName %></p>
<p><a href="AddStuDaka.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>&amp;zcid=<%= HttpUtility.UrlEncode(strFtablename) %>&amp;teacher=<%= HttpUtility.UrlEncode(strTeacherName) %>">添加考勤</a></p>
</asp:Content>
