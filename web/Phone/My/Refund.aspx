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
</body>
</html>
