<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_PelmeNia_pay" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>天府支付</title></head>
<body>
<form id="Form1" runat="server">
<asp:Button ID="submit" runat="server" Text="确认支付" OnClientClick="location.href = payUrl; return false;" />
</form>
<script>var payUrl = '<%= HttpUtility.JavaScriptStringEncode(PayApiUrl) %>';</script>
</body>
</html>
