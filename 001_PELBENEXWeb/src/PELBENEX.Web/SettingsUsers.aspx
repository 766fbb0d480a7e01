<%@ Page Title="Usuarios" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.SettingsUsers" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <style>
        .settings-layout { display: flex; gap: 16px; align-items: flex-start; }
        .settings-body { flex: 1; }
        .settings-menu { width: 220px; background: #fff; border: 1px solid #ddd; }
        .settings-menu-item { display: block; padding: 10px 12px; color: #1f3b5a; text-decoration: none; border-bottom: 1px solid #eee; }
        .settings-menu-item.active { background: #1f3b5a; color: #fff; }
        .usr-table { border-collapse: collapse; width: 100%; background: #fff; }
        .usr-table th, .usr-table td { border: 1px solid #ddd; padding: 6px; text-align: left; }
        .usr-row.inactive { color: #999; }
        .usr-role-badge, .usr-siglas { background: #def; border-radius: 3px; padding: 0 4px; margin-right: 3px; font-size: 90%; }
        .usr-actions a { margin-right: 8px; }
        .usr-actions a.btn-edit:after { content: 'Editar'; }
        .usr-actions a.btn-roles:after { content: 'Roles'; }
        .usr-actions a.btn-delete:after { content: 'Eliminar'; }
        .st-modal { display: none; position: fixed; inset: 0; background: rgba(0,0,0,.45); z-index: 900; }
        .st-modal.active { display: block; }
        .st-modal .box { background: #fff; width: 400px; margin: 5% auto; padding: 16px; border-radius: 6px; }
        .st-modal input[type=text] { width: 100%; padding: 6px; margin: 4px 0 10px; box-sizing: border-box; }
        .st-modal label { display: block; }
    </style>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div class="settings-layout">
        <asp:Literal ID="litSettingsMenu" runat="server" />
        <div class="settings-body">
            <h2>Usuarios</h2>
            <p>
                <input type="button" value="Nuevo usuario" onclick="openUserModal('', '', '', '', '', '', '')" />
                <input type="button" value="Alta masiva (XLSX)" onclick="PELBENEXModal.open('MassiveUsersWindow.aspx')" />
            </p>
            <asp:Literal ID="litUsers" runat="server" EnableViewState="false" />
        </div>
    </div>

    <div id="userModal" class="st-modal">
        <div class="box">
            <h3 id="userModalTitle">Usuario</h3>
            <asp:HiddenField ID="hfUserId" runat="server" />
            Nombre <asp:TextBox ID="txtFirstname" runat="server" />
            Apellido paterno <asp:TextBox ID="txtLastname" runat="server" />
            Apellido materno <asp:TextBox ID="txtLastname2" runat="server" />
            Teléfono <asp:TextBox ID="txtPhone" runat="server" />
            Correo <asp:TextBox ID="txtEmail" runat="server" />
            Unidad Administrativa
            <asp:Literal ID="litUADropdown" runat="server" />
            <asp:Button ID="btnSaveUser" runat="server" Text="Guardar" OnClick="btnSaveUser_Click" />
            <input type="button" value="Cancelar" onclick="document.getElementById('userModal').classList.remove('active')" />
        </div>
    </div>

    <div id="rolesModal" class="st-modal">
        <div class="box">
            <h3>Roles del usuario</h3>
            <asp:HiddenField ID="hfRolesUserId" runat="server" />
            <asp:Literal ID="litRolesCheckboxes" runat="server" />
            <p>
                <asp:Button ID="btnSaveRoles" runat="server" Text="Guardar roles" OnClick="btnSaveRoles_Click" />
                <input type="button" value="Cancelar" onclick="document.getElementById('rolesModal').classList.remove('active')" />
            </p>
        </div>
    </div>

    <script type="text/javascript">
        function openUserModal(id, first, last, last2, phone, email, uaId) {
            document.getElementById('<%= hfUserId.ClientID %>').value = id ? id : '';
            document.getElementById('<%= txtFirstname.ClientID %>').value = first || '';
            document.getElementById('<%= txtLastname.ClientID %>').value = last || '';
            document.getElementById('<%= txtLastname2.ClientID %>').value = last2 || '';
            document.getElementById('<%= txtPhone.ClientID %>').value = phone || '';
            document.getElementById('<%= txtEmail.ClientID %>').value = email || '';
            var ua = document.getElementById('ddlUA');
            if (ua) ua.value = uaId || '';
            document.getElementById('userModalTitle').innerHTML = id ? 'Editar usuario' : 'Nuevo usuario';
            document.getElementById('userModal').classList.add('active');
        }
        function openRolesModal(id, name) {
            __doPostBack('LoadRoles', id);
        }
        function confirmDelete(id, name) {
            if (confirm('¿Eliminar al usuario "' + name + '"?')) __doPostBack('DeleteUser', id);
        }
    </script>
</asp:Content>
