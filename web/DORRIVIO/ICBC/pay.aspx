<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_ICBC_pay" %>
