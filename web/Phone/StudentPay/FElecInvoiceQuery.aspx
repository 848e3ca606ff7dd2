<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_FElecInvoiceQuery" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width, initial-scale=1" /><title>发票查询</title></head>
<body>
<input type="hidden" id="scode" value="<%: Scode %>" />
<p><a href="<%: Surl %>">返回</a></p>
</body>
</html>
