<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_UserDel" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<form id="form1" runat="server"></form>
</asp:Content>
