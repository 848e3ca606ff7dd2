<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width, initial-scale=1" /><title>电子签名</title></head>
<body><p><%= HttpUtility.HtmlEncode(Request.QueryString["info"]) %></p></body>
</html>
