<%@ Page Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" Inherits="PELBENEX.Web.DocumentsView" Title="Documentos" %>
<%@ Register TagPrefix="cc" Namespace="System.Web.UI.HtmlControls" Assembly="PELBENEX.Web" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
    <style>
        .dv { display: flex; gap: 16px; align-items: flex-start; }
        .dv-tree { width: 260px; flex-shrink: 0; border-right: 1px solid #ddd; padding-right: 8px; }
        .dv-main { flex: 1; min-width: 0; }
        .dv-bar { display: flex; gap: 10px; align-items: center; flex-wrap: wrap; margin-bottom: 8px; }
        .dv-path { font-weight: bold; }
        .dv-table { width: 100%; border-collapse: collapse; }
        .dv-table th, .dv-table td { border-bottom: 1px solid #e4e4e4; padding: 4px 6px; text-align: left; font-size: 13px; }
        .dv-table td a { margin-right: 6px; }
        .tag { display: inline-block; background: #e6eefa; color: #234; border-radius: 8px; padding: 0 6px; margin: 1px; font-size: 11px; }
        .dv-empty { color: #777; padding: 12px; }
        .dv-preview { margin-top: 12px; border: 1px solid #ccc; padding: 6px; }
        .dv-preview iframe { width: 100%; height: 600px; border: 0; }
    </style>
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script type="text/javascript">
        function pbxOpen(url) { PELBENEXModal.open(url); return false; }
        function openUploadFileWindow(id) { return pbxOpen('UploadFileWindow.aspx?HierarchyId=' + id); }
        window.pelbenexRefresh = function () {
            var id = '<%= CurrentHierarchyId %>';
            if (id !== '0' && typeof __doPostBack === 'function') __doPostBack('RefreshContents', id);
            else window.location.reload();
        };
        function selectedDocIds() {
            var ids = [], boxes = document.querySelectorAll('input.doc-check');
            for (var i = 0; i < boxes.length; i++) if (boxes[i].checked) ids.push(boxes[i].value);
            return ids;
        }
        function updateMergeButton() {
            var b = document.getElementById('btnMergeSelected');
            if (b) b.disabled = selectedDocIds().length < 2;
        }
        function openMergeWindow() {
            var ids = selectedDocIds();
            if (ids.length < 2) { alert('Seleccione al menos dos documentos.'); return false; }
            return pbxOpen('MergePDF.aspx?DocumentIds=' + ids.join(','));
        }
    </script>
    <div class="dv">
        <div class="dv-tree">
            <asp:TextBox ID="txtSearch" runat="server" placeholder="Buscar carpeta..." Width="160px" />
            <asp:Button ID="btnSearch" runat="server" Text="Buscar" OnClick="btnSearch_Click" />
            <asp:TreeView ID="tvHierarchies" runat="server" OnSelectedNodeChanged="tvHierarchies_SelectedNodeChanged"
                ShowLines="false" NodeIndent="12" />
        </div>
        <div class="dv-main">
            <div class="dv-bar">
                <asp:LinkButton ID="btnGoBack" runat="server" Text="&larr; Regresar" OnClick="btnGoBack_Click" Visible="false" />
                <asp:Label ID="lblCurrentPath" runat="server" CssClass="dv-path" Text="Seleccione una Unidad Administrativa o carpeta" />
                <asp:Repeater ID="rptHeaderTags" runat="server">
                    <ItemTemplate><span class="tag"><%# Server.HtmlEncode(Convert.ToString(Container.DataItem)) %></span></ItemTemplate>
                </asp:Repeater>
                <asp:LinkButton ID="btnAddFile" runat="server" Text="+ Subir archivo" Visible="false" />
            </div>
            <asp:Repeater ID="rptContents" runat="server" OnItemCommand="rptContents_ItemCommand" OnItemDataBound="rptContents_ItemDataBound">
                <HeaderTemplate>
                    <div class="dv-bar">
                        <button type="button" id="btnMergeSelected" disabled="disabled" onclick="return openMergeWindow();">Unir PDF seleccionados</button>
                    </div>
                    <table class="dv-table">
                        <tr><th></th><th>Nombre</th><th>Archivo</th><th>Creado</th><th>Privado</th><th>Etiquetas</th><th>Acciones</th></tr>
                </HeaderTemplate>
                <ItemTemplate>
                    <tr>
                        <td><%# (string)Eval("ItemType") == "Document" ? "<input type=\"checkbox\" class=\"doc-check\" value=\"" + Eval("Id") + "\" onclick=\"updateMergeButton()\" />" : "" %></td>
                        <td><%# (string)Eval("ItemType") == "Folder" ? ((string)Eval("Icon") == "fas fa-box" ? "&#128230;" : "&#128193;") : "&#128196;" %>
                            <%# Server.HtmlEncode((string)Eval("Name")) %></td>
                        <td><%# Server.HtmlEncode((string)Eval("UserFilename") ?? "") %></td>
                        <td><%# Eval("Created") %></td>
                        <td><%# (bool)Eval("IsPrivate") ? "Sí" : "No" %></td>
                        <td>
                            <asp:Repeater ID="rptTags" runat="server">
                                <ItemTemplate><span class="tag"><%# Server.HtmlEncode(Convert.ToString(Container.DataItem)) %></span></ItemTemplate>
                            </asp:Repeater>
                        </td>
                        <td>
                            <asp:PlaceHolder ID="phFolder" runat="server" Visible='<%# (string)Eval("ItemType") == "Folder" %>'>
                                <asp:LinkButton ID="lnkOpenFolder" runat="server" CommandName="OpenFolder" CommandArgument='<%# Eval("Id") %>' Text="Abrir" />
                                <a href="#" onclick="return pbxOpen('RenameFolderWindow.aspx?HierarchyId=<%# Eval("Id") %>');">Renombrar</a>
                                <a href="#" onclick="return pbxOpen('ShareHierarchyWindow.aspx?HierarchyId=<%# Eval("Id") %>');">Compartir</a>
                                <a href="#" onclick="return pbxOpen('AddToListWindow.aspx?HierarchyId=<%# Eval("Id") %>');">Agregar a lista</a>
                                <asp:LinkButton ID="lnkDeleteFolder" runat="server" CommandName="DeleteFolder" CommandArgument='<%# Eval("Id") %>' Text="Eliminar"
                                    Visible='<%# (int)Eval("CreatedBy") == UserId %>' OnClientClick="return confirm('¿Eliminar la carpeta con sus subcarpetas y documentos?');" />
                            </asp:PlaceHolder>
                            <asp:PlaceHolder ID="phDocument" runat="server" Visible='<%# (string)Eval("ItemType") == "Document" %>'>
                                <asp:LinkButton ID="lnkPreview" runat="server" CommandName="PreviewDocument" CommandArgument='<%# Eval("Id") %>' Text="Vista previa" />
                                <asp:LinkButton ID="lnkDownload" runat="server" CommandName="DownloadDocument" CommandArgument='<%# Eval("Id") %>' Text="Descargar" />
                                <a href="#" onclick="return pbxOpen('RenameDocumentWindow.aspx?DocumentId=<%# Eval("Id") %>');">Renombrar</a>
                                <a href="#" onclick="return pbxOpen('ShareDocumentWindow.aspx?DocumentId=<%# Eval("Id") %>');">Compartir</a>
                                <a href="#" onclick="return pbxOpen('AddToListWindow.aspx?DocumentId=<%# Eval("Id") %>');">Agregar a lista</a>
                                <asp:LinkButton ID="lnkDeleteDocument" runat="server" CommandName="DeleteDocument" CommandArgument='<%# Eval("Id") %>' Text="Eliminar"
                                    Visible='<%# (int)Eval("CreatedBy") == UserId %>' OnClientClick="return confirm('¿Eliminar el documento?');" />
                            </asp:PlaceHolder>
                        </td>
                    </tr>
                </ItemTemplate>
                <FooterTemplate></table></FooterTemplate>
            </asp:Repeater>
            <div id="empty_folder_message" runat="server" visible="false" class="dv-empty">
                <asp:Label ID="lblEmptyFolder" runat="server" Text="Esta carpeta está vacía." />
            </div>
            <div id="previewPane" runat="server" visible="false" class="dv-preview">
                <asp:LinkButton ID="btnPrev" runat="server" Text="&laquo; Anterior" OnClick="btnPrev_Click" />
                <asp:LinkButton ID="btnNext" runat="server" Text="Siguiente &raquo;" OnClick="btnNext_Click" />
                <asp:HiddenField ID="hfCurrentPreviewId" runat="server" />
                <cc:HtmlIframe ID="previewFrame" runat="server" />
            </div>
        </div>
    </div>
</asp:Content>
