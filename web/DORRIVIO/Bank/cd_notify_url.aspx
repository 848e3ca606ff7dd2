<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_Bank_cd_notify_url" %>
