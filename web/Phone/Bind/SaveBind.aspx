<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Bind_SaveBind" %>
