<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_ProjectFee_Cyraro_AddFee" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>迎新报名</h1>
<p>学号 <%= strStID %> 姓名 <%= strStudentName %> 性别 <%= strSex %> 班级 <%= strClass %></p>
<p>自愿购买床上用品 <%= IsLoan %></p>
<form action="../SavePlan.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>" method="post">
<p>自愿购买床上用品 <select name="FFREEITEM9"><option>否</option><option<%= IsLoan == "是" ? " selected" : "" %>>是</option></select> <button>保存</button></p>
</form>
</asp:Content>
