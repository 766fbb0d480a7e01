<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.Download" %>
