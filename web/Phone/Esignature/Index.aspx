<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Esignature_Index" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= HttpUtility.HtmlEncode(strCustomerName) %></h1>
<p>姓名：<%= HttpUtility.HtmlEncode(strStudentName) %> 性别：<%= HttpUtility.HtmlEncode(strSex) %></p>
<p>身份证号：<%= HttpUtility.HtmlEncode(strStID) %></p>
<p>年级：<%= HttpUtility.HtmlEncode(strGrade) %> <%= HttpUtility.HtmlEncode(strRank) %></p>
<p>备注：<%= HttpUtility.HtmlEncode(strRemarks) %></p>
<p><%= strNowTime %></p>
<p><a href="ESList.aspx?sId=<%= HttpUtility.UrlEncode(strZcID) %>">电子签名</a></p>
</asp:Content>
