<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Default" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<meta name="viewport" content="width=device-width, initial-scale=1" />
<title><%= HttpUtility.HtmlEncode(strCustomerName) %></title>
</head>
<body>
<h1><%= HttpUtility.HtmlEncode(strCustomerName) %></h1>
<% string bind = "Bind/UserBind.aspx?opID=" + HttpUtility.UrlEncode(strOpenID); %>
<ul>
<% if (strUseAddMoneyModule == "0") { %><li><a href="<%= bind %>&amp;p=1"><%= CardRecharge %></a></li><% } %>
<% if (strStudentModule == "1") { %><li><a href="<%= bind %>"><%= StuPay %></a></li><% } %>
<% if (strHeadMasterModule == "1") { %><li><a href="<%= bind %>"><%= HeadMasterQuery %></a></li><% } %>
<% if (strChargeModule == "1") { %><li><a href="<%= bind %>"><%= ChargeCount %></a></li><% } %>
<% if (strFinanceModule == "1") { %><li><a href="<%= bind %>"><%= FinancialCount %></a></li><% } %>
<% if (strLeaderModule == "1") { %><li><a href="<%= bind %>"><%= LeaderQuery %></a></li><% } %>
</ul>
<% if (MobileBindState == "1") { %><p><a href="UserDel.aspx?opID=<%= HttpUtility.UrlEncode(strOpenID) %>">解除绑定</a></p><% } %>
<% if (vSysType == "1") { %><script>var wxConfig = <%= strConfig %>;</script><% } %>
</body>
</html>
