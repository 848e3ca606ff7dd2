<%@ Page Language="C#" AutoEventWireup="true" Inherits="GetPassToken" %>
