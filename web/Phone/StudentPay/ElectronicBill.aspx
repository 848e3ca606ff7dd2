<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_ElectronicBill" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= ReceiptBillTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p><a class="weui-btn <%: IsDisTypeUse %>">领取票据</a></p>
</asp:Content>
