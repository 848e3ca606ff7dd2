<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_AddStu" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>添加学生</h1>
<p>扫描学生的缴费二维码即可添加该学生。</p>
<p><a href="MyList.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">学生列表</a></p>
</asp:Content>
