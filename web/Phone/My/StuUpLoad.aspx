<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_StuUpLoad" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<p>最多上传 <%= LimitNum %> 张图片</p>
<% if (vSysType == "1") { %><script>var wxConfig = <%= strConfig %>;</script><% } %>
</asp:Content>
