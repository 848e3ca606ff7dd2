<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Esignature_ESGH2" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width, initial-scale=1" /><title>电子签名</title></head>
<body>
<% string file = EsType + "-" + StuId + "-" + PNum + ".jpg"; %>
<p><img src="/Upload/Img/<%= HttpUtility.UrlPathEncode(file) %>" alt="<%= HttpUtility.HtmlEncode(file) %>" style="width:100%" /></p>
<p><a href="ESGH2.aspx?t=<%= HttpUtility.UrlEncode(file) %>">下载</a></p>
</body>
</html>
