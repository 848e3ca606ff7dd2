<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_Esignature_SaveSign" %>
