<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_FastPay_Index" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>快速缴费</h1>
<p><%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>注册号：<%: strZcID %></p>
<input type="hidden" id="bankPayType" value="<%= strBankPayType %>" />
<input type="hidden" id="sysType" value="<%= strSysType %>" />
</asp:Content>
