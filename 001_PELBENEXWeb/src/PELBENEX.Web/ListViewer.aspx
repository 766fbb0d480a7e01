<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Site1.Master" Inherits="PELBENEX.Web.ListViewer" Title="Mis listas" %>
<%@ Register TagPrefix="cc" Namespace="System.Web.UI.HtmlControls" Assembly="PELBENEX.Web" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
    <style>
        .lv-wrap { display: flex; gap: 16px; align-items: flex-start; }
        .lv-lists { flex: 1; }
        .lv-list { border: 1px solid #ddd; border-radius: 4px; padding: 8px 12px; margin-bottom: 12px; }
        .lv-head { display: flex; justify-content: space-between; align-items: baseline; }
        .lv-desc { color: #777; font-size: 0.85rem; }
        .lv-doc { display: flex; justify-content: space-between; padding: 3px 0; border-bottom: 1px solid #f0f0f0; }
        .lv-doc a { margin-left: 10px; }
        .lv-preview { flex: 1; border: 1px solid #ddd; border-radius: 4px; padding: 8px; }
        .lv-preview iframe { width: 100%; height: 600px; border: 0; }
        .lv-muted { color: #888; font-size: 0.85rem; }
    </style>
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Mis listas</h2>
    <div class="lv-wrap">
        <div class="lv-lists">
            <asp:Repeater ID="rptLists" runat="server" OnItemDataBound="rptLists_ItemDataBound" OnItemCommand="rptLists_ItemCommand">
                <ItemTemplate>
                    <div class="lv-list">
                        <div class="lv-head">
                            <strong><%# Eval("Name") %></strong>
                            <asp:LinkButton ID="btnDeleteList" runat="server" CommandName="DeleteList" CommandArgument='<%# Eval("Id") %>'
                                OnClientClick="return confirm('¿Está seguro que desea eliminar esta lista?');">Eliminar lista</asp:LinkButton>
                        </div>
                        <div class="lv-desc"><%# Eval("Description") %></div>
                        <asp:Repeater ID="rptDocuments" runat="server" OnItemCommand="rptDocuments_ItemCommand">
                            <ItemTemplate>
                                <div class="lv-doc">
                                    <span><%# HttpUtility.HtmlEncode(Eval("Documents.UserFilename")) %></span>
                                    <span>
                                        <asp:LinkButton ID="lnkPreview" runat="server" CommandName="PreviewDocument" CommandArgument='<%# Eval("DocumentId") %>'>Vista previa</asp:LinkButton>
                                        <asp:LinkButton ID="lnkRemove" runat="server" CommandName="RemoveDocument" CommandArgument='<%# Eval("Id") %>'
                                            OnClientClick="return confirm('¿Quitar el documento de la lista?');">Quitar</asp:LinkButton>
                                    </span>
                                </div>
                            </ItemTemplate>
                            <FooterTemplate>
                                <asp:Label ID="lblNoDocs" runat="server" CssClass="lv-muted" Text="La lista no contiene documentos."
                                    Visible='<%# ((Repeater)Container.Parent).Items.Count == 0 %>' />
                            </FooterTemplate>
                        </asp:Repeater>
                    </div>
                </ItemTemplate>
                <FooterTemplate>
                    <asp:Label ID="lblNoLists" runat="server" CssClass="lv-muted" Text="No tiene listas."
                        Visible='<%# ((Repeater)Container.Parent).Items.Count == 0 %>' />
                </FooterTemplate>
            </asp:Repeater>
        </div>
        <div id="previewPane" runat="server" class="lv-preview" visible="false">
            <strong><asp:Label ID="lblPreviewDocName" runat="server" /></strong>
            <cc:HtmlIframe ID="previewFrame" runat="server" />
        </div>
    </div>
</asp:Content>
