<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_MyList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>学生列表</h1>
<p>当前学生：<%: strStuId %></p>
<p><a href="AddStu.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">添加学生</a></p>
</asp:Content>
