<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.UploadFileWindow" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Subir archivo</title>
    <style>
        body { font-family: Arial, sans-serif; font-size: 14px; margin: 16px; }
        .row { margin-bottom: 12px; }
        .status { color: #b03030; display: block; margin-top: 10px; }
    </style>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Subir archivo PDF</h3>
        <div class="row"><asp:FileUpload ID="fileUpload1" runat="server" accept=".pdf,application/pdf" /></div>
        <asp:Button ID="btnUpload" runat="server" Text="Subir" OnClick="btnUpload_Click" />
        <asp:Label ID="lblStatus" runat="server" CssClass="status" EnableViewState="false" />
    </form>
</body>
</html>
