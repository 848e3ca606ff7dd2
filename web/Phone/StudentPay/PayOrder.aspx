<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_StudentPay_PayOrder" %>
