<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_GetQRCode" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width, initial-scale=1" /><title>缴费二维码</title></head>
<body>
<h1><%: strStudentName %></h1>
<p id="qrcode"><%: strQRcode %></p>
</body>
</html>
