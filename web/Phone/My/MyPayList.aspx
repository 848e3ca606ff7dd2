<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_MyPayList" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= QueryPayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<input type="hidden" id="isUseOrderQuery" value="<%= strIsUseOrderQuery %>" />
<input type="hidden" id="bsKey" value="<%= strOrderKey %>" />
<input type="hidden" id="refundClass" value="<%= strIsRefundUse %>" />
<input type="hidden" id="sh" value="<%: strStuAndHeadMaster %>" />
<% if (strUrl != "") { %><p><a href="<%: strUrl %>">返回</a></p><% } %>
</asp:Content>
