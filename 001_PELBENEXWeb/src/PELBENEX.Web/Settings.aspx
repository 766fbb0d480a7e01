<%@ Page Title="Configuración" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.Settings" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <style>
        .settings-layout { display: flex; gap: 16px; align-items: flex-start; }
        .settings-menu { width: 220px; background: #fff; border: 1px solid #ddd; }
        .settings-menu-item { display: block; padding: 10px 12px; color: #1f3b5a; text-decoration: none; border-bottom: 1px solid #eee; }
        .settings-menu-item.active { background: #1f3b5a; color: #fff; }
    </style>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div class="settings-layout">
        <asp:Literal ID="litSettingsMenu" runat="server" />
        <div>
            <h2>Configuración</h2>
            <p>Seleccione una opción del menú.</p>
        </div>
    </div>
</asp:Content>
