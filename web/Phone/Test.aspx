<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Test" %>
<!DOCTYPE html>
<html>
<head><title>模板消息</title></head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="Button1" runat="server" Text="发送" OnClick="Button1_Click" />
    </form>
</body>
</html>
