<%@ Page Title="Unidades Administrativas" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.SettingsUnidadesAdministrativas" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <style>
        .settings-layout { display: flex; gap: 16px; align-items: flex-start; }
        .settings-body { flex: 1; }
        .settings-menu { width: 220px; background: #fff; border: 1px solid #ddd; }
        .settings-menu-item { display: block; padding: 10px 12px; color: #1f3b5a; text-decoration: none; border-bottom: 1px solid #eee; }
        .settings-menu-item.active { background: #1f3b5a; color: #fff; }
        .ua-tree-table { border-collapse: collapse; width: 100%; background: #fff; }
        .ua-tree-table th, .ua-tree-table td { border: 1px solid #ddd; padding: 6px; text-align: left; }
        .ua-row.inactive { color: #999; }
        .ua-indent { display: inline-block; width: 20px; }
        .ua-toggle { display: inline-block; width: 16px; cursor: pointer; }
        .ua-siglas { background: #def; border-radius: 3px; padding: 0 4px; }
        .ua-actions a { margin-right: 8px; }
        .ua-actions a.btn-add:after { content: 'Agregar'; }
        .ua-actions a.btn-edit:after { content: 'Editar'; }
        .ua-actions a.btn-delete:after { content: 'Desactivar'; }
        .st-modal { display: none; position: fixed; inset: 0; background: rgba(0,0,0,.45); z-index: 900; }
        .st-modal.active { display: block; }
        .st-modal .box { background: #fff; width: 420px; margin: 6% auto; padding: 16px; border-radius: 6px; }
        .st-modal input[type=text] { width: 100%; padding: 6px; margin: 4px 0 10px; box-sizing: border-box; }
    </style>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div class="settings-layout">
        <asp:Literal ID="litSettingsMenu" runat="server" />
        <div class="settings-body">
            <h2>Unidades Administrativas</h2>
            <p><input type="button" value="Nueva unidad" onclick="openAddModal('', '')" /></p>
            <asp:Literal ID="litTree" runat="server" />
        </div>
    </div>

    <div id="uaModal" class="st-modal">
        <div class="box">
            <h3 id="uaModalTitle">Unidad Administrativa</h3>
            <asp:HiddenField ID="hfEditId" runat="server" />
            <asp:HiddenField ID="hfParentId" runat="server" />
            Nombre <asp:TextBox ID="txtNombre" runat="server" required="required" />
            Nombre corto <asp:TextBox ID="txtNombreCorto" runat="server" />
            Siglas <asp:TextBox ID="txtSiglas" runat="server" required="required" />
            Posición <asp:TextBox ID="txtPosicion" runat="server" />
            <asp:Button ID="btnSave" runat="server" Text="Guardar" OnClick="btnSave_Click" />
            <input type="button" value="Cancelar" onclick="document.getElementById('uaModal').classList.remove('active')" />
        </div>
    </div>

    <script type="text/javascript">
        function showUAModal(title, editId, parentId, nombre, corto, siglas, posicion) {
            document.getElementById('uaModalTitle').innerHTML = title;
            document.getElementById('<%= hfEditId.ClientID %>').value = editId;
            document.getElementById('<%= hfParentId.ClientID %>').value = parentId;
            document.getElementById('<%= txtNombre.ClientID %>').value = nombre;
            document.getElementById('<%= txtNombreCorto.ClientID %>').value = corto;
            document.getElementById('<%= txtSiglas.ClientID %>').value = siglas;
            document.getElementById('<%= txtPosicion.ClientID %>').value = posicion;
            document.getElementById('uaModal').classList.add('active');
        }
        function openAddModal(parentId, siglas) {
            showUAModal(parentId ? 'Nueva sub-unidad de ' + siglas : 'Nueva unidad', '', parentId || '', '', '', '', '0');
        }
        function openEditModal(id, nombre, corto, siglas, posicion) {
            showUAModal('Editar unidad', id, '', nombre, corto, siglas, posicion);
        }
        function confirmDeactivate(id, siglas) {
            if (confirm('¿Desactivar la unidad ' + siglas + ' y sus subordinadas?')) __doPostBack('Deactivate', id);
        }
        function toggleChildren(id) {
            var t = document.getElementById('toggle-' + id);
            var collapse = t.getAttribute('data-collapsed') !== '1';
            t.setAttribute('data-collapsed', collapse ? '1' : '0');
            t.innerHTML = collapse ? '&#9654;' : '&#9660;';
            var rows = document.querySelectorAll('tr[data-parent-path]');
            for (var i = 0; i < rows.length; i++) {
                if (rows[i].getAttribute('data-parent-path').indexOf(',' + id + ',') < 0) continue;
                rows[i].style.display = collapse ? 'none' : '';
                var sub = document.getElementById('toggle-' + rows[i].getAttribute('data-id'));
                if (!collapse && sub) { sub.setAttribute('data-collapsed', '0'); sub.innerHTML = '&#9660;'; }
            }
        }
    </script>
</asp:Content>
