<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_GalleVioSet" %>
