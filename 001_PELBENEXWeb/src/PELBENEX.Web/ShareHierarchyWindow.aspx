<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.ShareHierarchyWindow" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Compartir carpeta</title>
    <style>
        body { font-family: Arial, sans-serif; font-size: 14px; margin: 12px; color: #333; }
        h3 { margin: 12px 0 6px; font-size: 1rem; }
        select, input[type=text] { width: 100%; box-sizing: border-box; padding: 5px; margin-bottom: 6px; }
        .btn { padding: 5px 12px; cursor: pointer; }
        .result { background: #eafaf1; border: 1px solid #27ae60; padding: 8px; margin: 8px 0; }
        .row { padding: 4px 0; border-bottom: 1px solid #eee; }
        .row input { font-size: 0.8rem; }
        .muted { color: #888; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Compartir con</h3>
        <asp:DropDownList ID="ddlUsers" runat="server" />
        <asp:Button ID="btnShare" runat="server" Text="Compartir" CssClass="btn" OnClick="btnShare_Click" />

        <asp:Panel ID="pnlShareResult" runat="server" CssClass="result" Visible="false">
            Enlace para compartir:
            <asp:TextBox ID="txtShareLink" runat="server" ReadOnly="true" onclick="this.select();" />
        </asp:Panel>

        <h3>Compartido con</h3>
        <asp:Repeater ID="rptSharedWith" runat="server" OnItemCommand="rptSharedWith_ItemCommand">
            <ItemTemplate>
                <div class="row">
                    <%# Eval("Users.FullName") %>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandName="Remove" CommandArgument='<%# Eval("UserId") %>'
                        OnClientClick="return confirm('¿Dejar de compartir con este usuario?');">Quitar</asp:LinkButton>
                    <input type="text" readonly="readonly" onclick="this.select();"
                        value="<%# Request.Url.GetLeftPart(UriPartial.Authority) + Request.ApplicationPath.TrimEnd('/') %>/SharedHierarchyViewer.aspx?ID=<%# Eval("ShareLink") %>" />
                </div>
            </ItemTemplate>
            <FooterTemplate>
                <asp:Label ID="lblNoShares" runat="server" CssClass="muted" Text="Aún no se ha compartido esta carpeta."
                    Visible='<%# ((Repeater)Container.Parent).Items.Count == 0 %>' />
            </FooterTemplate>
        </asp:Repeater>

        <p style="margin-top:14px;">
            <input type="button" class="btn" value="Cerrar"
                onclick="if (window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild(); else window.close();" />
        </p>
    </form>
</body>
</html>
