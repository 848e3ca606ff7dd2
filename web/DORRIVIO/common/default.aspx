<%@ Page Language="C#" AutoEventWireup="true" Inherits="ALRITOR.DORRIVIO.common._default" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>支付宝支付</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
