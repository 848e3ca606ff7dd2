<%@ Control Language="C#" AutoEventWireup="true" Inherits="Phone_UC_PayType" %>
<% if (strMsg != "") { %><p class="pay-msg"><%= strMsg %></p><% } %>
