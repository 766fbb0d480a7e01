<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.Logout" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>PELBENEX - Salir</title></head>
<body><p>Sesión cerrada. <a href="Login.aspx">Ingresar</a></p></body>
</html>
