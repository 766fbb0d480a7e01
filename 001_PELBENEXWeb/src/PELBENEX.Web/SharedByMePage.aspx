<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Site1.Master" Inherits="PELBENEX.Web.SharedByMePage" Title="Compartido por mí" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
    <style>
        .sh-table { border-collapse: collapse; width: 100%; margin-bottom: 16px; }
        .sh-table th, .sh-table td { border-bottom: 1px solid #eee; padding: 5px 8px; text-align: left; }
        .sh-muted { color: #888; }
    </style>
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Compartido por mí</h2>

    <h3>Carpetas</h3>
    <asp:Repeater ID="rptSharedHierarchies" runat="server" OnItemCommand="rptSharedHierarchies_ItemCommand">
        <HeaderTemplate><table class="sh-table"><tr><th>Carpeta</th><th>Compartida con</th><th>Fecha</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# HttpUtility.HtmlEncode(Eval("Hierarchies.Name")) %></td>
                <td><%# Eval("Users.FullName") %></td>
                <td><%# Eval("Created", "{0:dd/MM/yyyy HH:mm}") %></td>
                <td><asp:LinkButton ID="lnkUnshare" runat="server" CommandName="Unshare" CommandArgument='<%# Eval("HierarchyId") + "|" + Eval("UserId") %>'
                    OnClientClick="return confirm('¿Dejar de compartir esta carpeta?');">Dejar de compartir</asp:LinkButton></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:Label ID="lblEmptyFolders" runat="server" CssClass="sh-muted" Text="No ha compartido carpetas." />

    <h3>Documentos</h3>
    <asp:Repeater ID="rptSharedDocuments" runat="server" OnItemCommand="rptSharedDocuments_ItemCommand">
        <HeaderTemplate><table class="sh-table"><tr><th>Documento</th><th>Compartido con</th><th>Fecha</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# HttpUtility.HtmlEncode(Eval("Documents.UserFilename")) %></td>
                <td><%# Eval("Users.FullName") %></td>
                <td><%# Eval("Created", "{0:dd/MM/yyyy HH:mm}") %></td>
                <td><asp:LinkButton ID="lnkUnshare" runat="server" CommandName="Unshare" CommandArgument='<%# Eval("DocumentId") + "|" + Eval("UserId") %>'
                    OnClientClick="return confirm('¿Dejar de compartir este documento?');">Dejar de compartir</asp:LinkButton></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:Label ID="lblEmptyDocs" runat="server" CssClass="sh-muted" Text="No ha compartido documentos." />
</asp:Content>
