<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.UserRoleCatalog" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>PELBENEX - Catálogo de roles</title>
    <style> body { font-family: Arial, sans-serif; margin: 16px; } </style>
</head>
<body>
    <form id="form1" runat="server">
        <h2>Catálogo de roles</h2>
        <p>No hay elementos en el catálogo.</p>
    </form>
</body>
</html>
