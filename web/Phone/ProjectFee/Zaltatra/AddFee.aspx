<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_ProjectFee_Zaltatra_AddFee" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>迎新报名</h1>
<p>学号 <%= strStID %> 姓名 <%= strStudentName %> 性别 <%= strSex %> 班级 <%= strClass %></p>
<p>住宿类别 <%= HotelType %></p>
<p>是否助学贷款 <%= IsLoan %> 贷款金额 <%= LoanAmount %></p>
<p>是否缓交学费 <%= IsReduction %> 缓交金额 <%= ReductionAmount %></p>
<form action="../SavePlan.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>" method="post">
<p>住宿类别 <input name="ORGNUM" value="<%: HotelType %>" /></p>
<p>是否助学贷款 <select name="FFREEITEM11"><option>否</option><option<%= IsLoan == "是" ? " selected" : "" %>>是</option></select> 贷款金额 <input type="number" name="FFREEITEM21" value="<%: LoanAmount %>" /></p>
<p>是否缓交学费 <select name="FFREEITEM31"><option>否</option><option<%= IsReduction == "是" ? " selected" : "" %>>是</option></select> 缓交金额 <input type="number" name="FFREEITEM10" value="<%: ReductionAmount %>" /></p>
<p><button>保存</button></p>
</form>
</asp:Content>
