<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_FinanceCount_Index" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>财务处统计</h1>
<p>工号 <%= strMobile %> 姓名 <%= strSTUFF_NAME %></p>
</asp:Content>
