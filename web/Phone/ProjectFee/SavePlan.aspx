<%@ Page Language="C#" AutoEventWireup="true" Inherits="Phone_ProjectFee_SavePlan" %>
