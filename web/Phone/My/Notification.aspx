<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_Notification" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width, initial-scale=1" /><title>录取通知书</title></head>
<body>
<% string file = TzsType + "-" + StuId + ".jpg"; %>
<p><img src="/images/tzs/<%= HttpUtility.UrlPathEncode(file) %>" alt="<%= HttpUtility.HtmlEncode(file) %>" style="width:100%" /></p>
<p><a href="Notification.aspx?t=<%= HttpUtility.UrlEncode(file) %>">下载</a></p>
</body>
</html>
