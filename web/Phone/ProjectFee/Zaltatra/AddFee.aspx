<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_ProjectFee_Zaltatra_AddFee" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>迎新报名</h1>
<p>学号 <%= strStID %> 姓名 <%= strStudentName %> 性别 <%= strSex %> 班级 <%= strClass %></p>
<p>住宿类别 <%= HotelType %></p>
<p>是否助学贷款 <%= IsLoan %> 贷款金额 <%= LoanAmount %></p>
<p>是否缓交学费 <%= IsReduction %> 缓交金额 <%= ReductionAmount %></p>
</asp:Content>
