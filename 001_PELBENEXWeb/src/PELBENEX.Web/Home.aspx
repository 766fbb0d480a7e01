<%@ Page Title="Inicio" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.Home" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Inicio</h2>
    <table class="grid" style="width: auto;">
        <tr><th>Cajas abiertas</th><td><asp:Label ID="lblOpenCajas" runat="server" /></td></tr>
        <tr><th>Documentos</th><td><asp:Label ID="lblTotalDocuments" runat="server" /></td></tr>
        <tr><th>Usuarios activos</th><td><asp:Label ID="lblTotalUsers" runat="server" /></td></tr>
    </table>
</asp:Content>
