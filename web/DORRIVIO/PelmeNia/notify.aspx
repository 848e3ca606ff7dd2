<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_PelmeNia_notify" %>
