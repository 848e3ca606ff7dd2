<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_Ccb_cardNotify" %>
