<%@ Page Language="C#" AutoEventWireup="true" Inherits="SysAuth_LifeCode_Index" %>
