<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="PELBENEX.Web.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>PELBENEX - Ingreso</title>
    <style>
        body { font-family: Arial, sans-serif; background: #1f3b5a; }
        .login { background: #fff; width: 320px; margin: 10% auto; padding: 24px; border-radius: 6px; }
        .login input[type=text], .login input[type=password] { width: 100%; padding: 6px; margin: 4px 0 12px; box-sizing: border-box; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <div class="login">
            <h2>PELBENEX</h2>
            <label>Usuario</label>
            <asp:TextBox ID="txtUserName" runat="server" />
            <label>Contraseña</label>
            <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
            <asp:Button ID="btnLogin" runat="server" Text="Ingresar" OnClick="btnLogin_Click" />
            <p><asp:Label ID="lblMessage" runat="server" /></p>
        </div>
    </form>
</body>
</html>
