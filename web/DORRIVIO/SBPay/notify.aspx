<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_SBPay_notify" %>
