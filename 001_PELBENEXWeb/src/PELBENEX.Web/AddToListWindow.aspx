<%@ Page Language="C#" AutoEventWireup="true" Inherits="PELBENEX.Web.AddToListWindow" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Agregar a lista</title>
    <style>
        body { font-family: Arial, sans-serif; font-size: 14px; margin: 12px; color: #333; }
        h3 { margin: 12px 0 6px; font-size: 1rem; }
        input[type=text], select { width: 100%; box-sizing: border-box; padding: 5px; margin-bottom: 6px; }
        .btn { padding: 5px 12px; cursor: pointer; }
        .list-row { display: flex; justify-content: space-between; padding: 4px 0; border-bottom: 1px solid #eee; }
        .muted { color: #888; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Panel ID="pnlMain" runat="server">
            <asp:Label ID="lblMessage" runat="server" />

            <h3>Agregar a una lista existente</h3>
            <asp:DropDownList ID="ddlUserLists" runat="server" />
            <asp:Button ID="btnAddToList" runat="server" Text="Agregar" CssClass="btn" OnClick="btnAddToList_Click" />

            <h3>Crear una lista nueva</h3>
            <asp:TextBox ID="txtNewListName" runat="server" placeholder="Nombre de la lista" MaxLength="200" />
            <asp:TextBox ID="txtNewListDescription" runat="server" placeholder="Descripción (opcional)" MaxLength="500" />
            <asp:Button ID="btnCreateAndAdd" runat="server" Text="Crear y agregar" CssClass="btn" OnClick="btnCreateAndAdd_Click" />

            <asp:Panel ID="sectionCurrentLists" runat="server">
                <h3>Listas que contienen este documento</h3>
                <asp:Repeater ID="rptCurrentLists" runat="server" OnItemCommand="rptCurrentLists_ItemCommand">
                    <ItemTemplate>
                        <div class="list-row">
                            <span><%# HttpUtility.HtmlEncode(Eval("Name")) %></span>
                            <asp:LinkButton ID="lnkRemove" runat="server" CommandName="Remove" CommandArgument='<%# Eval("Id") %>'
                                OnClientClick="return confirm('¿Quitar el documento de esta lista?');">Quitar</asp:LinkButton>
                        </div>
                    </ItemTemplate>
                </asp:Repeater>
                <p id="pNoLists" runat="server" class="muted">El documento no está en ninguna lista.</p>
            </asp:Panel>
        </asp:Panel>
        <p style="margin-top:14px;">
            <input type="button" class="btn" value="Cerrar"
                onclick="if (window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild(); else window.close();" />
        </p>
    </form>
</body>
</html>
