<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_PayFeeList" MasterPageFile="~/MasterPageWechat.master" %>
<%@ Register Src="~/Phone/UC/PayType.ascx" TagPrefix="uc" TagName="PayType" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= PayTitle %></h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<% if (strTerm != "") { %><p>学期：<%: strTerm %></p><% } %>
<% if (strIsFastPay != "") { %><p>交费状态：<%= strIsFastPay %></p><% } %>
<p>费用：<%= strFeeName %></p>
<input type="hidden" id="isAllFee" value="<%= strIsAllFee %>" />
<input type="hidden" id="sysType" value="<%= strSysType %>" />
<input type="hidden" id="tfIsProrateAccUse" value="<%= strTFIsProrateAccUse %>" />
<form method="post" action="PayOrder.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">
<input type="hidden" name="pt" value="0" />
<input type="hidden" name="term" value="<%: strTerm %>" />
<table class="fees">
<% if (strZcID != "") foreach (System.Data.DataRow r in new DAL().GetPayFeeList(strZcID, strTerm, strFeeName).Rows) { %>
<tr><% if (strIsAllFee == "1") { %><td><input type="hidden" name="fid" value="<%= r["ID"] %>" /><%: r["MARKETID"] %> <%: r["ITEMMC"] %></td><td><%: r["FOWE"] %><input type="hidden" name="fmoney<%= r["ID"] %>" value="<%= r["FOWE"] %>" /></td><% } else { %><td><label><input type="checkbox" name="fid" value="<%= r["ID"] %>" /> <%: r["MARKETID"] %> <%: r["ITEMMC"] %></label></td><td><input name="fmoney<%= r["ID"] %>" value="<%= r["FOWE"] %>" /></td><% } %><td>应缴 <%: r["FMONEY"] %></td></tr>
<% } %>
</table>
<uc:PayType ID="PayType" runat="server" />
<!-- #include virtual="~/Phone/UC/Banks.inc" -->
<p><button type="submit">确认支付</button></p>
</form>
<p><a href="<%: strQRcodeUrl %>">分享缴费二维码</a></p>
</asp:Content>
