<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_HeadMasterQuery_AddStuDaka" MasterPageFile="~/MasterPageWechat.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h1>添加考勤</h1>
<p>学号 <%= strStID %> 姓名 <%= strStudentName %> 性别 <%= strSex %> 班级 <%= strClass %></p>
<p>班主任 <%= strTeacherName %></p>
<form action="SaveStuDaka.aspx?oi=<%= HttpUtility.UrlEncode(strOpenID) %>" method="post">
<input type="hidden" name="zcid" value="<%: strFtablename %>" /><input type="hidden" name="teacher" value="<%: strTeacherName %>" />
<p>类型 <select name="type"><% foreach (Model.Enum.IsType t in Enum.GetValues(typeof(Model.Enum.IsType))) { %><option value="<%= (int)t %>"><%= t %></option><% } %></select></p>
<p>开始 <input type="date" name="begTime" /> 结束 <input type="date" name="endTime" /></p>
<p>备注 <input name="remark" /> <button>保存</button></p>
</form>
</asp:Content>
