<%@ Page Title="Bitácora" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.LogReport" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <style>
        .settings-layout { display: flex; gap: 16px; align-items: flex-start; }
        .settings-body { flex: 1; }
        .settings-menu { width: 220px; background: #fff; border: 1px solid #ddd; }
        .settings-menu-item { display: block; padding: 10px 12px; color: #1f3b5a; text-decoration: none; border-bottom: 1px solid #eee; }
        .settings-menu-item.active { background: #1f3b5a; color: #fff; }
        .log-filters { margin-bottom: 12px; }
        .log-filters span { margin-right: 10px; }
        .log-table { border-collapse: collapse; width: 100%; background: #fff; }
        .log-table th, .log-table td { border: 1px solid #ddd; padding: 6px; text-align: left; }
    </style>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div class="settings-layout">
        <asp:Literal ID="litSettingsMenu" runat="server" />
        <div class="settings-body">
            <h2>Bitácora</h2>
            <div class="log-filters">
                <span>Desde <asp:TextBox ID="txtFrom" runat="server" placeholder="aaaa-mm-dd" /></span>
                <span>Hasta <asp:TextBox ID="txtTo" runat="server" placeholder="aaaa-mm-dd" /></span>
                <span>Evento
                    <asp:DropDownList ID="ddlEvents" runat="server" AppendDataBoundItems="true">
                        <asp:ListItem Value="0" Text="-- Todos --" />
                    </asp:DropDownList></span>
                <span>Usuario
                    <asp:DropDownList ID="ddlUsers" runat="server" AppendDataBoundItems="true">
                        <asp:ListItem Value="" Text="-- Todos --" />
                    </asp:DropDownList></span>
                <asp:Button ID="btnSearch" runat="server" Text="Buscar" OnClick="btnSearch_Click" />
            </div>
            <asp:Literal ID="litLogs" runat="server" EnableViewState="false" />
        </div>
    </div>
</asp:Content>
