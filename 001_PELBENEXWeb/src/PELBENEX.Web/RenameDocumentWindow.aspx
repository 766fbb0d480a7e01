<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.RenameDocumentWindow" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Renombrar documento</title>
    <style>
        body { font-family: Arial, sans-serif; font-size: 14px; margin: 16px; }
        .row { margin-bottom: 12px; }
        .status { color: #b03030; display: block; margin-top: 10px; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Renombrar documento</h3>
        <div class="row">
            <label for="<%= txtUserFilename.ClientID %>">Nombre del archivo</label><br />
            <asp:TextBox ID="txtUserFilename" runat="server" Width="320px" MaxLength="250" />
        </div>
        <asp:Button ID="btnSave" runat="server" Text="Guardar" OnClick="btnSave_Click" />
        <asp:Label ID="lblStatus" runat="server" CssClass="status" EnableViewState="false" />
    </form>
</body>
</html>
