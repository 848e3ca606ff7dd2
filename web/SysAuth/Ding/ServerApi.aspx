<%@ Page Language="C#" AutoEventWireup="true" Inherits="SysAuth_Ding_ServerApi" %>
