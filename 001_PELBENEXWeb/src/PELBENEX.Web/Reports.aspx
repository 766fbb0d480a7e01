<%@ Page Title="Reportes" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.Reports" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Reportes</h2>
    <p>No hay reportes disponibles.</p>
</asp:Content>
