<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Bind_UserAgreement" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<meta name="viewport" content="width=device-width, initial-scale=1" />
<title>用户协议</title>
</head>
<body>
<h1><%= HttpUtility.HtmlEncode(strCustomerName) %>用户协议</h1>
<p>本平台由<%= HttpUtility.HtmlEncode(strCustomerName) %>提供，用于学生及家长绑定学生信息、查询和缴纳学校费用。</p>
<p>绑定即表示您确认所填信息真实，并同意学校为缴费之用保存您的微信标识与绑定的学生信息；解除绑定后该信息即被删除。</p>
</body>
</html>
