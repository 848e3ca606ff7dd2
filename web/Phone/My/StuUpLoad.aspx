<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_StuUpLoad" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<p>最多上传 <%= LimitNum %> 张图片</p>
<form method="post" enctype="multipart/form-data" action="SaveUpLoad.aspx<%= HttpUtility.HtmlAttributeEncode(Request.Url.Query) %>">
<p><input type="file" name="pic" accept="image/*" /> <button>上传</button></p>
</form>
<% if (vSysType == "1") { %><script>var wxConfig = <%= strConfig %>;</script><% } %>
</asp:Content>
