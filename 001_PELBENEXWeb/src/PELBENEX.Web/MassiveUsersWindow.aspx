<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.MassiveUsersWindow" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>PELBENEX - Alta masiva de usuarios</title>
    <link rel="stylesheet" href="fontawesome/css/all.min.css" />
    <style>
        body { font-family: Arial, sans-serif; margin: 16px; }
        .results-table { border-collapse: collapse; width: 100%; margin-top: 10px; }
        .results-table th, .results-table td { border: 1px solid #ddd; padding: 4px 6px; text-align: left; }
        .result-ok { color: #28a745; } .result-skip { color: #e67e00; } .result-err { color: #dc3545; }
        .summary { margin-top: 10px; padding: 8px; background: #e9f7ef; }
        .summary.has-errors { background: #fdecea; }
    </style>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <h2>Alta masiva de usuarios</h2>
        <asp:Panel ID="pnlUpload" runat="server">
            <p>Archivo .xlsx con encabezados en la primera fila y, desde la segunda, una fila por usuario:
               columna A nombre completo, B siglas de la Unidad Administrativa, C correo.
               Los usuarios creados reciben los roles CONSULTA y ESCANEAR.</p>
            <asp:FileUpload ID="fileUpload1" runat="server" accept=".xlsx" />
            <asp:Button ID="btnDarDeAlta" runat="server" Text="Dar de alta" OnClick="btnDarDeAlta_Click" />
        </asp:Panel>
        <p><asp:Label ID="lblStatus" runat="server" /></p>
        <asp:Literal ID="litResults" runat="server" />
        <p><input type="button" value="Cerrar" onclick="if (window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild(); else window.close();" /></p>
    </form>
</body>
</html>
