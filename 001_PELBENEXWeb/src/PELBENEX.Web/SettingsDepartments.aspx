<%@ Page Title="Unidades Administrativas" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.SettingsDepartments" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <p><a href="SettingsUnidadesAdministrativas.aspx">Unidades Administrativas</a></p>
</asp:Content>
