<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Leader_Default" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>校领导查询</h1>
<p>工号 <%= strMobile %> 姓名 <%= strSTUFF_NAME %></p>
</asp:Content>
