<%@ Page Language="C#" AutoEventWireup="true" Inherits="DORRIVIO_GalleVio_notify" %>
