<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Esignature_Index" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1><%= HttpUtility.HtmlEncode(strCustomerName) %></h1>
<p>姓名：<%= HttpUtility.HtmlEncode(strStudentName) %> 性别：<%= HttpUtility.HtmlEncode(strSex) %></p>
<p>身份证号：<%= HttpUtility.HtmlEncode(strStID) %></p>
<p>年级：<%= HttpUtility.HtmlEncode(strGrade) %> <%= HttpUtility.HtmlEncode(strRank) %></p>
<p>备注：<%= HttpUtility.HtmlEncode(strRemarks) %></p>
<p><%= strNowTime %></p>
<form method="post" enctype="multipart/form-data" action="SaveSign.aspx<%= HttpUtility.HtmlAttributeEncode(Request.Url.Query) %>">
<p>学生签名 <input type="hidden" name="esType" value="1" /><input type="file" name="pic" accept="image/*" /> <button>签名</button></p>
</form>
<p><a href="ESList.aspx?sId=<%= HttpUtility.UrlEncode(strZcID) %>">电子签名</a></p>
</asp:Content>
