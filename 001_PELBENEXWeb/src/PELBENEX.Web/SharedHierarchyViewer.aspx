<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.SharedHierarchyViewer" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Carpeta compartida</title>
    <style>
        body { font-family: Arial, sans-serif; font-size: 14px; margin: 16px; color: #333; }
        table { border-collapse: collapse; width: 100%; }
        th, td { border-bottom: 1px solid #eee; padding: 5px 8px; text-align: left; }
        .muted { color: #888; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h2>Carpeta: <asp:Label ID="lblFolderName" runat="server" /></h2>
        <p class="muted">Compartida por: <asp:Label ID="lblSharedBy" runat="server" /></p>
        <asp:Repeater ID="rptDocuments" runat="server">
            <HeaderTemplate><table><tr><th>Folio</th><th>Documento</th><th>Fecha</th></tr></HeaderTemplate>
            <ItemTemplate>
                <tr>
                    <td><%# Eval("DocumentId") %></td>
                    <td><a href='SharedDocumentViewer.aspx?ID=<%# Eval("PreviewLink") %>' target="_blank"><%# HttpUtility.HtmlEncode(Eval("Title")) %></a></td>
                    <td><%# Eval("Created", "{0:dd/MM/yyyy HH:mm}") %></td>
                </tr>
            </ItemTemplate>
            <FooterTemplate></table></FooterTemplate>
        </asp:Repeater>
        <asp:Panel ID="pnlEmpty" runat="server" Visible="false" CssClass="muted">La carpeta no contiene documentos.</asp:Panel>
    </form>
</body>
</html>
