<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_FinanceCount_Default" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>收费处统计</h1>
<p>工号 <%= strMobile %> 姓名 <%= strSTUFF_NAME %></p>
<p>日期 <input type="date" name="begTime" value="<%= strBegTime %>" /> 至 <input type="date" name="endTime" value="<%= strEndTime %>" /></p>
</asp:Content>
