<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_HeadMasterQuery_SaveKaoQin" %>
