<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Esignature_ES" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width, initial-scale=1" /><title><%= HttpUtility.HtmlEncode(strCustomerName) %></title></head>
<body>
<p>姓名：<%= HttpUtility.HtmlEncode(strStudentName) %> 性别：<%= HttpUtility.HtmlEncode(strSex) %></p>
<p>身份证号：<%= HttpUtility.HtmlEncode(strStID) %></p>
<p>年级：<%= HttpUtility.HtmlEncode(strGrade) %> <%= HttpUtility.HtmlEncode(strRank) %></p>
<p>备注：<%= HttpUtility.HtmlEncode(strRemarks) %></p>
<p><%= strNowTime %></p>
</body>
</html>
