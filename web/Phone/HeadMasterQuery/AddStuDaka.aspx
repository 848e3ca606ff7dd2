<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_HeadMasterQuery_AddStuDaka" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>添加考勤</h1>
<p>学号 <%= strStID %> 姓名 <%= strStudentName %> 性别 <%= strSex %> 班级 <%= strClass %></p>
<p>班主任 <%= strTeacherName %></p>
</asp:Content>
