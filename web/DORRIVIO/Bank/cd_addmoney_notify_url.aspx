<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_Bank_cd_addmoney_notify_url" %>
