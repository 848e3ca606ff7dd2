<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_TongLian_notify" %>
