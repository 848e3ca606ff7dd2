<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_My_SaveUpLoad" %>
