<%@ Page Title="Tags" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.SettingsBadges" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <style>
        .settings-layout { display: flex; gap: 16px; align-items: flex-start; }
        .settings-body { flex: 1; }
        .settings-menu { width: 220px; background: #fff; border: 1px solid #ddd; }
        .settings-menu-item { display: block; padding: 10px 12px; color: #1f3b5a; text-decoration: none; border-bottom: 1px solid #eee; }
        .settings-menu-item.active { background: #1f3b5a; color: #fff; }
        .tag-table { border-collapse: collapse; width: 100%; background: #fff; }
        .tag-table th, .tag-table td { border: 1px solid #ddd; padding: 6px; text-align: left; }
        .tag-actions a { margin-right: 10px; }
        .st-modal { display: none; position: fixed; inset: 0; background: rgba(0,0,0,.45); z-index: 900; }
        .st-modal.active { display: block; }
        .st-modal .box { background: #fff; width: 360px; margin: 10% auto; padding: 16px; border-radius: 6px; }
        .st-modal input[type=text] { width: 100%; padding: 6px; margin: 4px 0 12px; box-sizing: border-box; }
    </style>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div class="settings-layout">
        <asp:Literal ID="litSettingsMenu" runat="server" />
        <div class="settings-body">
            <h2>Tags</h2>
            <p><input type="button" value="Nuevo tag" onclick="openTagModal('', '')" /></p>
            <asp:Literal ID="litTags" runat="server" EnableViewState="false" />
        </div>
    </div>

    <div id="tagModal" class="st-modal">
        <div class="box">
            <h3 id="tagModalTitle">Tag</h3>
            <asp:HiddenField ID="hfTagId" runat="server" />
            <label>Nombre</label>
            <asp:TextBox ID="txtTagName" runat="server" MaxLength="100" />
            <asp:Button ID="btnSaveTag" runat="server" Text="Guardar" OnClick="btnSaveTag_Click" />
            <input type="button" value="Cancelar" onclick="document.getElementById('tagModal').classList.remove('active')" />
        </div>
    </div>

    <script type="text/javascript">
        function openTagModal(id, name) {
            document.getElementById('<%= hfTagId.ClientID %>').value = id ? id : '';
            document.getElementById('<%= txtTagName.ClientID %>').value = name || '';
            document.getElementById('tagModalTitle').innerHTML = id ? 'Renombrar tag' : 'Nuevo tag';
            document.getElementById('tagModal').classList.add('active');
            document.getElementById('<%= txtTagName.ClientID %>').focus();
        }
        function confirmDeleteTag(id, name) {
            if (confirm('¿Eliminar el tag "' + name + '"?')) __doPostBack('DeleteTag', id);
        }
    </script>
</asp:Content>
