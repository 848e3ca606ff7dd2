<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_MyPayInfo" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= QueryPayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>订单号：<%: strOrderId %></p>
</asp:Content>
