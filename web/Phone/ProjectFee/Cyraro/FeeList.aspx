<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_ProjectFee_Cyraro_FeeList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>缴费项目</h1>
<p>学号 <%= strStID %> 姓名 <%= strStudentName %> 性别 <%= strSex %> 班级 <%= strClass %></p>
<!-- #include virtual="~/Phone/ProjectFee/PlanList.inc" -->
</asp:Content>
