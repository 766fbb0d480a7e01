<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.SharedDocumentViewer" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Documento compartido</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
