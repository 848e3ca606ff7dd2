<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_Index" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<% string oi = HttpUtility.UrlEncode(strOpenID); %>
<h1>我的</h1>
<p><%: strStuId %> <%: strStudentName %></p>
<p>缴费限额：<%: strStudentLimit %></p>
<ul>
<li><a href="MyList.aspx?oi=<%= oi %>">学生列表</a></li>
<li><a href="AddStu.aspx?oi=<%= oi %>">添加学生</a></li>
<% if (IsUseOrderQuery == "0") { %><li><a href="MyPayList.aspx?oi=<%= oi %>">我的缴费</a></li><% } %>
<% if (strIsUseES == "0" || strIsUseES == "2") { %><li><a href="../Esignature/Index.aspx?oi=<%= oi %>">电子签名</a></li><% } %>
<% if (strIsUseTzs == "0") { %><li><a href="Notification.aspx?sId=<%= HttpUtility.UrlEncode(strStuId) %>">录取通知书</a></li><% } %>
<% if (strIsUseUpload == "0") { %><li><a href="StuUpLoad.aspx?oi=<%= oi %>">资料上传</a></li><% } %>
</ul>
<input type="hidden" id="isUseDhz" value="<%= strIsUseDhz %>" />
<input type="hidden" id="isUseScore" value="<%= strIsUseScore %>" />
<input type="hidden" id="isUseGraduateCer" value="<%= strIsUseGraduateCer %>" />
<input type="hidden" id="isUseLeaveSys" value="<%= strIsUseLeaveSys %>" />
<input type="hidden" id="isUseShop" value="<%= strIsUseShop %>" />
</asp:Content>
