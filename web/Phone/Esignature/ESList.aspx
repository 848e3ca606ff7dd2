<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Esignature_ESList" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width, initial-scale=1" /><title>电子签名</title></head>
<body>
<% string sId = HttpUtility.UrlEncode(StuId); %>
<ul>
<li><a href="ES1.aspx?esType=2&amp;p=1&amp;sId=<%= sId %>">ES1</a></li>
<li><a href="ESGH0.aspx?esType=3&amp;p=0&amp;sId=<%= sId %>">ESGH0</a></li>
<li><a href="ESGH2.aspx?esType=3&amp;p=2&amp;sId=<%= sId %>">ESGH2</a></li>
<li><a href="ESGH3.aspx?esType=3&amp;p=1&amp;sId=<%= sId %>">ESGH3</a></li>
</ul>
<form method="post" enctype="multipart/form-data" action="SaveSign.aspx<%= HttpUtility.HtmlAttributeEncode(Request.Url.Query) %>">
<p>家长签名 <input type="hidden" name="esType" value="2" /><input type="file" name="pic" accept="image/*" /> <button>签名</button></p>
</form>
<form method="post" enctype="multipart/form-data" action="SaveSign.aspx<%= HttpUtility.HtmlAttributeEncode(Request.Url.Query) %>">
<p>合同签名 <input type="hidden" name="esType" value="3" /><input type="file" name="pic" accept="image/*" /> <button>签名</button></p>
</form>
</body>
</html>
