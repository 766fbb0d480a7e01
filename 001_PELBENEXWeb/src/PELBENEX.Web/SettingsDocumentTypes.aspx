<%@ Page Title="Tipos de documento" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.SettingsDocumentTypes" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Tipos de documento</h2>
    <p>No hay tipos de documento configurables.</p>
</asp:Content>
