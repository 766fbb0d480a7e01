<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.MergePDFWindow" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Unir PDF</title>
    <style>
        body { font-family: Arial, sans-serif; font-size: 14px; margin: 16px; }
        .row { margin-bottom: 12px; }
        .status-label { display: block; margin-top: 10px; }
        .status-error { color: #b03030; }
        .status-success { color: #2a7a2a; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Unir PDF</h3>
        <div class="row">Documentos seleccionados: <asp:Label ID="lblDocCount" runat="server" Text="0" /></div>
        <div class="row">
            <label for="<%= txtFilename.ClientID %>">Nombre del nuevo archivo</label><br />
            <asp:TextBox ID="txtFilename" runat="server" Width="320px" MaxLength="250" />
        </div>
        <div class="row">
            <label for="<%= ddlFolder.ClientID %>">Carpeta destino</label><br />
            <asp:DropDownList ID="ddlFolder" runat="server" />
        </div>
        <div class="row"><asp:CheckBox ID="chkDeleteOriginals" runat="server" Text="Eliminar los documentos originales" /></div>
        <asp:Button ID="btnMerge" runat="server" Text="Unir" OnClick="btnMerge_Click" />
        <asp:Label ID="lblStatus" runat="server" CssClass="status-label" />
    </form>
</body>
</html>
