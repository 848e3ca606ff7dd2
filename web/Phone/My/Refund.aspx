<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_Refund" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<meta name="viewport" content="width=device-width, initial-scale=1" />
<title><%= QueryPayTitle %></title>
</head>
<body>
<h1>退费</h1>
<p><%= StudentInfo %>：<%: strStID %> <%: strStudentName %> <%: strSex %> <%: strClass %></p>
<p>订单号：<%: strOrderId %> 支付单号：<%: strWxOrderId %></p>
<form method="post" action="AddRefund.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>">
<input type="hidden" name="orderId" value="<%: strOrderId %>" />
<input type="hidden" name="wxOrderId" value="<%: strWxOrderId %>" />
<input type="hidden" name="par" value="<%: Request.QueryString["par"] %>" />
<ul>
<% foreach (System.Data.DataRow r in new DAL().GetRefundFeeList(strOrderId).Rows) { %><li><label><input type="checkbox" name="fid" value="<%: r["MM_单据号"] %>" /> <%: r["MM_期间"] %> <%: r["MM_项目名称"] %> <%: r["MM_退费金额"] %></label></li>
<% } %></ul>
<button type="submit">申请退费</button>
</form>
</body>
</html>
