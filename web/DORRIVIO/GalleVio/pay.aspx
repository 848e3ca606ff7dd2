<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_GalleVio_pay" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>汇付天下支付</title></head>
<body>
<form id="Form1" runat="server">
<asp:Button ID="submit" runat="server" Text="确认支付" OnClientClick="callpay(); return false;" />
</form>
<script>
function callpay() {
    WeixinJSBridge.invoke('getBrandWCPayRequest', <%= wxJsApiParam %>, function (res) { });
}
</script>
</body>
</html>
