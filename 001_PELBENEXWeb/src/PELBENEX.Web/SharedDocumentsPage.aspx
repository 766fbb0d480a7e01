<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Site1.Master" Inherits="PELBENEX.Web.SharedDocumentsPage" Title="Compartido conmigo" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
    <style>
        .sh-table { border-collapse: collapse; width: 100%; margin-bottom: 16px; }
        .sh-table th, .sh-table td { border-bottom: 1px solid #eee; padding: 5px 8px; text-align: left; }
        .sh-muted { color: #888; }
    </style>
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Compartido conmigo</h2>

    <h3>Carpetas</h3>
    <asp:Repeater ID="rptSharedHierarchies" runat="server">
        <HeaderTemplate><table class="sh-table"><tr><th>Carpeta</th><th>Compartida por</th><th>Fecha</th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><a href='SharedHierarchyViewer.aspx?ID=<%# Eval("ShareLink") %>'><%# HttpUtility.HtmlEncode(Eval("Hierarchies.Name")) %></a></td>
                <td><%# Eval("Users1.FullName") %></td>
                <td><%# Eval("Created", "{0:dd/MM/yyyy HH:mm}") %></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:Label ID="lblEmptyFolders" runat="server" CssClass="sh-muted" Text="No hay carpetas compartidas con usted." />

    <h3>Documentos</h3>
    <asp:Repeater ID="rptSharedDocuments" runat="server">
        <HeaderTemplate><table class="sh-table"><tr><th>Documento</th><th>Compartido por</th><th>Fecha</th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><a href='SharedDocumentViewer.aspx?ID=<%# Eval("ShareLink") %>' target="_blank"><%# HttpUtility.HtmlEncode(Eval("Documents.UserFilename")) %></a></td>
                <td><%# Eval("Users1.FullName") %></td>
                <td><%# Eval("Created", "{0:dd/MM/yyyy HH:mm}") %></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:Label ID="lblEmpty" runat="server" CssClass="sh-muted" Text="No hay documentos compartidos con usted." />
</asp:Content>
