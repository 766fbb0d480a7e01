<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Site1.Master" Inherits="PELBENEX.Web.Search" %>
<%@ Register TagPrefix="cc" Namespace="System.Web.UI.HtmlControls" Assembly="PELBENEX.Web" %>

<asp:Content ContentPlaceHolderID="head" runat="server">
    <style>
        .search-bar { margin: 10px 0; }
        .search-bar input[type=text] { width: 350px; padding: 4px; }
        .snippet { font-size: 90%; color: #444; }
        .highlight { background: #ff0; font-weight: bold; }
        .tag { background: #def; border-radius: 3px; padding: 0 4px; margin-right: 3px; font-size: 90%; }
        .preview { margin-top: 12px; border: 1px solid #ccc; padding: 6px; }
        .preview iframe { width: 100%; height: 600px; border: 0; }
    </style>
</asp:Content>

<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Búsqueda</h2>
    <div class="search-bar">
        <asp:TextBox ID="txtSearchQuery" runat="server" placeholder="Carpeta, texto, número o nombre de archivo" />
        <asp:Button ID="btnSearch" runat="server" Text="Buscar" OnClick="btnSearch_Click" />
        <asp:CheckBox ID="chkFilterByTag" runat="server" Text="Buscar por etiquetas" AutoPostBack="true"
            OnCheckedChanged="chkFilterByTag_CheckedChanged" />
        <asp:RadioButtonList ID="rblTagSearchOptions" runat="server" Visible="false"
            RepeatDirection="Horizontal" RepeatLayout="Flow">
            <asp:ListItem Value="Only" Text="Solo etiquetas" Selected="True" />
            <asp:ListItem Value="Also" Text="Etiquetas y también lo demás" />
        </asp:RadioButtonList>
    </div>

    <asp:Repeater ID="rptSearchResults" runat="server"
        OnItemDataBound="rptSearchResults_ItemDataBound" OnItemCommand="rptSearchResults_ItemCommand">
        <HeaderTemplate>
            <table class="grid">
                <tr><th>Tipo</th><th>Nombre</th><th>Ruta</th><th>UA</th><th>Creado</th><th>Etiquetas</th><th></th></tr>
        </HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# (string)Eval("ItemType") == "Document" ? "Documento" : "Carpeta" %></td>
                <td>
                    <%# HttpUtility.HtmlEncode(Eval("Name")) %>
                    <%# Eval("UserFilename") != null ? "<br />" + HttpUtility.HtmlEncode(Eval("UserFilename")) : "" %>
                    <%# Eval("OcrSnippet") != null ? "<div class=\"snippet\">" + Eval("OcrSnippet") + "</div>" : "" %>
                </td>
                <td><%# HttpUtility.HtmlEncode(Eval("Path")) %></td>
                <td><%# HttpUtility.HtmlEncode(Eval("UANombreCorto")) %></td>
                <td><%# Eval("Created", "{0:dd/MM/yyyy HH:mm}") %></td>
                <td>
                    <asp:Repeater ID="rptTags" runat="server">
                        <ItemTemplate><span class="tag"><%# HttpUtility.HtmlEncode(Container.DataItem) %></span></ItemTemplate>
                    </asp:Repeater>
                </td>
                <td>
                    <asp:LinkButton ID="lnkPreview" runat="server" Text="Vista previa" CommandName="PreviewDocument"
                        CommandArgument='<%# Eval("Id") %>' Visible='<%# (string)Eval("ItemType") == "Document" %>' />
                    <asp:LinkButton ID="lnkDownload" runat="server" Text="Descargar" CommandName="DownloadDocument"
                        CommandArgument='<%# Eval("Id") %>' Visible='<%# (string)Eval("ItemType") == "Document" %>' />
                </td>
            </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
            <%# ((System.Collections.ICollection)rptSearchResults.DataSource).Count == 0 ? "<p>Sin resultados.</p>" : "" %>
        </FooterTemplate>
    </asp:Repeater>

    <div id="previewPane" runat="server" visible="false" class="preview">
        <asp:LinkButton ID="btnPrev" runat="server" Text="&laquo; Anterior" OnClick="btnPrev_Click" />
        &nbsp;
        <asp:LinkButton ID="btnNext" runat="server" Text="Siguiente &raquo;" OnClick="btnNext_Click" />
        <asp:HiddenField ID="hfCurrentPreviewId" runat="server" />
        <cc:HtmlIframe ID="previewFrame" runat="server" />
    </div>
</asp:Content>
