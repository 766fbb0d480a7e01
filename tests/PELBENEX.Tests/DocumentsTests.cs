/*
 * Drives the document pages end to end through a logged-in Browser and checks both the returned
 * HTML and the database rows behind it. xUnit builds a new instance for every test, so each test
 * gets its own unit, CONSULTA user, level-1 caja and level-2 folder, and tests share no data.
 * Helpers build small PDFs in memory, upload them through the upload window and read back the new
 * document id, reopen a folder the way the windows' refresh does, and name repeater controls for
 * postbacks. Most tests upload first, then open the folder, then post back on a row.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PELBENEX.BL;
using PELBENEX.DA;
using Xunit;

namespace PELBENEX.Tests
{
    /// <summary>DocumentsView and its windows: browse, upload, preview, download, rename, merge, delete.</summary>
    public class DocumentsTests
    {
        /// <summary>
        /// Name prefix that ASP.NET gives controls inside the master page's content placeholder.
        /// Postback targets and form fields of DocumentsView must carry it, while the pop-up
        /// windows' fields are posted without it.
        /// </summary>
        const string P = "ctl00$ContentPlaceHolder1$";
        readonly UnidadAdministrativa _ua;
        readonly Users _user;
        readonly Hierarchies _caja, _folder;
        readonly Browser _b;

        public DocumentsTests()
        {
            // Site.Unique keeps siglas and caja names apart across runs, so leftovers from earlier
            // runs cannot collide.
            _ua = UnidadAdministrativaBL.AddUnidad("Unidad de Documentos", "Documentos", Site.Unique("UD"), 1, null);
            _user = Site.NewUser(_ua.Siglas, "CONSULTA");
            _caja = new HierarchyBL().AddHierarchy(Site.Unique("Caja"), 1, null, _user.Id, _ua.Id);
            _folder = new HierarchyBL().AddHierarchy("Expedientes", 2, _caja.Id, _user.Id, _ua.Id);
            _b = new Browser().Login(_user.Username, _user.Password);
        }

        /// <summary>A PDF of the given number of empty pages.</summary>
        static byte[] Pdf(int pages, string mark)
        {
            // Object 1 is the catalog and object 2 the page tree, whose Kids point at objects 3 to
            // pages+2. For pages = 2 that gives [3 0 R 4 0 R] /Count 2.
            var objs = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(3, pages).Select(i => i + " 0 R")) + "] /Count " + pages + " >>" };
            objs.AddRange(Enumerable.Repeat("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>", pages));
            // The mark goes in a comment line so that PDFs with the same page count still differ
            // in bytes.
            var sb = new StringBuilder("%PDF-1.4\n%" + mark + "\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++)
            {
                // Each offset is taken before its object is appended. Since the text is ASCII, a
                // character count equals the byte offset that the xref table needs.
                offsets.Add(sb.Length);
                sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
            }
            int xref = sb.Length;
            // The xref counts every object plus the free entry 0, so two pages give four objects
            // and a size of 5. Each offset is padded to the ten digits the format fixes.
            sb.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) sb.Append(o.ToString("D10") + " 00000 n \n");
            sb.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Counts page dictionaries by text match. The \b keeps /Type /Pages from matching, so
        /// Pdf(3, ...) yields 3. Only uncompressed page objects are seen.
        /// </summary>
        static int PageCount(byte[] pdf) => Regex.Matches(Encoding.ASCII.GetString(pdf), @"/Type\s*/Page\b").Count;

        /// <summary>
        /// Loads the upload window for the folder, then posts the file with the Subir button,
        /// returning the browser on the result page.
        /// </summary>
        Browser UploadWindow(int folderId, string name, byte[] content) =>
            _b.Get("UploadFileWindow.aspx?HierarchyId=" + folderId).Upload("fileUpload1", name, content, ("btnUpload", "Subir"));

        /// <summary>
        /// Fails the test unless the page reports success. It then takes the highest document id
        /// this user has in the folder as the new one, which holds while a test uploads one file at
        /// a time.
        /// </summary>
        int Upload(int folderId, string name, byte[] content)
        {
            Assert.Contains("Archivo subido exitosamente", UploadWindow(folderId, name, content).Html);
            return Convert.ToInt32(Site.Scalar("SELECT MAX(Id) FROM Documents WHERE HierarchyId = @p1 AND CreatedBy = @p2", folderId, _user.Id));
        }

        /// <summary>DocumentsView showing a folder, as the windows' refresh does.</summary>
        Browser Open(Browser b, int folderId) => b.Get("DocumentsView.aspx").PostBack("RefreshContents", folderId.ToString());

        /// <summary>
        /// Repeater item names are two-digit. For example, Row(1, "lnkPreview") gives
        /// ctl00$ContentPlaceHolder1$rptContents$ctl01$lnkPreview, the first listed row.
        /// </summary>
        static string Row(int item, string control) => P + "rptContents$ctl" + item.ToString("D2") + "$" + control;

        /// <summary>A user of a new UA, with a caja of its own.</summary>
        static (Browser browser, Hierarchies caja) Stranger()
        {
            // The new unit differs from the test's own, so this user stands outside the folders
            // built in the constructor.
            var user = Site.NewUser(UnidadAdministrativaBL.AddUnidad("Otra unidad", "Otra", Site.Unique("OU"), 1, null).Siglas, "CONSULTA");
            return (new Browser().Login(user.Username, user.Password), new HierarchyBL().AddHierarchy(Site.Unique("Caja"), 1, null, user.Id, user.UnidadAdministrativaId));
        }

        static int Count(string table, string where, params object[] values) =>
            Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM " + table + " WHERE " + where, values));

        [Fact]
        public void BrowsingShowsCajasFoldersTagsTheBackButtonAndFiltersTheTree()
        {
            // The tag and the names holding <, > and & check that the view shows tags and
            // HTML-encodes names both in the tree and in the contents.
            var tag = Site.Unique("etiqueta");
            new HierarchyBL().AddTagsToHierarchy(_folder.Id, new List<string> { tag }, _user.Id);
            new HierarchyBL().AddHierarchy("Otra <caja>", 1, null, _user.Id, _ua.Id);
            new HierarchyBL().AddHierarchy("Memoria <2024> & anexos", 2, _caja.Id, _user.Id, _ua.Id);

            _b.Get("DocumentsView.aspx");
            Assert.Contains("&#128193; Otra &lt;caja&gt;<", _b.Html);
            Assert.Contains("&#128193; Memoria &lt;2024&gt; &amp; anexos<", _b.Html);
            // Pulls this unit's TreeView postback argument (sel| followed by the node path) out of
            // the rendered tree, so the test can select the node as a click would.
            var uaNode = Regex.Match(_b.Html, @"(sel\|[0-9_]+)&#39;\)"">&#127970; " + _ua.Siglas + "<").Groups[1].Value;
            _b.PostBack(P + "tvHierarchies", uaNode);
            Assert.Contains(_ua.Siglas + " - Documentos<", _b.Html);
            Assert.Contains("Otra &lt;caja&gt;", _b.Html);

            // The first row at the unit level is expected to be the test's caja, and the first row
            // inside it the Expedientes folder.
            _b.PostBack(Row(1, "lnkOpenFolder"));
            Assert.Contains(_ua.Siglas + " &gt; " + _caja.Name + "<", _b.Html);
            Assert.Contains("class=\"tag\">" + tag + "<", _b.Html);
            _b.PostBack(Row(1, "lnkOpenFolder"));
            Assert.Contains(_caja.Name + " &gt; Expedientes<", _b.Html);
            Assert.Contains("Esta carpeta está vacía.", _b.Html);
            // An empty folder still offers the upload window for its own id.
            Assert.Contains("openUploadFileWindow(" + _folder.Id + ")", _b.Html);

            // Each Back goes up one level: from folder to caja, then from caja to the unit.
            _b.PostBack(P + "btnGoBack");
            Assert.Contains(_ua.Siglas + " &gt; " + _caja.Name + "<", _b.Html);
            _b.PostBack(P + "btnGoBack");
            Assert.Contains(_ua.Siglas + " - Documentos<", _b.Html);

            // A lowercase search still finds Expedientes, while the caja that does not match drops
            // out of the tree.
            _b.Post((P + "txtSearch", "expedientes"), (P + "btnSearch", "Buscar"));
            Assert.Contains("&#128193; Expedientes<", _b.Html);
            Assert.DoesNotContain("&#128193; Otra &lt;caja&gt;<", _b.Html);
        }

        [Fact]
        public void UploadAcceptsOnlyPdfFilesAndTheDocumentIsListed()
        {
            // Three uploads must all fail: an empty file name, a non-PDF file, and an upload by a
            // user of another unit. The zero count afterwards proves none of them stored a row.
            Assert.Contains("Seleccione el archivo a subir.", UploadWindow(_folder.Id, "", new byte[0]).Html);
            Assert.Contains("Sólo se permiten archivos PDF.", UploadWindow(_folder.Id, "nota.txt", Encoding.ASCII.GetBytes("hola")).Html);
            var stranger = Stranger().browser.Get("UploadFileWindow.aspx?HierarchyId=" + _folder.Id);
            Assert.DoesNotContain("Archivo subido exitosamente", stranger.Upload("fileUpload1", "Ajeno.pdf", Pdf(1, "ajeno"), ("btnUpload", "Subir")).Html);
            Assert.Equal(0, Count("Documents", "HierarchyId = @p1", _folder.Id));

            var id = Upload(_folder.Id, "Informe anual.pdf", Pdf(1, "informe"));
            // A successful save answers with the closeFromChild call instead of the form.
            Assert.Contains("closeFromChild", _b.Html);
            Assert.Equal("Informe anual.pdf", Site.Scalar("SELECT UserFilename FROM Documents WHERE Id = @p1", id));
            Open(_b, _folder.Id);
            // The listing shows the id zero-padded to eight digits, e.g. 42 as 00000042, and links
            // to the rename, share and add-to-list windows.
            Assert.Contains(id.ToString("D8"), _b.Html);
            Assert.Contains("Informe anual.pdf", _b.Html);
            Assert.Contains("RenameDocumentWindow.aspx?DocumentId=" + id, _b.Html);
            Assert.Contains("ShareDocumentWindow.aspx?DocumentId=" + id, _b.Html);
            Assert.Contains("AddToListWindow.aspx?DocumentId=" + id, _b.Html);
        }

        [Fact]
        public void PreviewShowsThePdfInThePaneAndWalksTheFolder()
        {
            var first = Upload(_folder.Id, "Uno.pdf", Pdf(1, "uno"));
            var second = Upload(_folder.Id, "Dos.pdf", Pdf(2, "dos"));

            // Row 1 holds the first upload. The first document has no Prev button and the last has
            // no Next, so the pane walks the folder's listed order.
            Open(_b, _folder.Id).PostBack(Row(1, "lnkPreview"));
            Assert.Contains("src=\"Preview.aspx?id=" + first + "\"", _b.Html);
            Assert.DoesNotContain("ContentPlaceHolder1_btnPrev", _b.Html);
            _b.PostBack(P + "btnNext");
            Assert.Contains("src=\"Preview.aspx?id=" + second + "\"", _b.Html);
            Assert.DoesNotContain("ContentPlaceHolder1_btnNext", _b.Html);
            _b.PostBack(P + "btnPrev");
            Assert.Contains("src=\"Preview.aspx?id=" + first + "\"", _b.Html);

            // Pdf is deterministic, so building it again with the same arguments gives the exact
            // bytes the preview must return.
            _b.Get("Preview.aspx?id=" + second);
            Assert.Equal("application/pdf", _b.ContentType);
            Assert.Equal(Pdf(2, "dos"), _b.Body);
        }

        [Fact]
        public void DownloadGivesTheUploadedBytesAndRefusesBadIds()
        {
            var pdf = Pdf(2, "descarga");
            var id = Upload(_folder.Id, "Acta.pdf", pdf);

            // The row's download link answers with a 302 to Download.aspx rather than sending the
            // file itself.
            Open(_b, _folder.Id).PostBack(Row(1, "lnkDownload"));
            Assert.Equal(302, _b.Status);
            Assert.EndsWith("Download.aspx?id=" + id, _b.Location);
            _b.Get("Download.aspx?id=" + id);
            Assert.Equal(200, _b.Status);
            Assert.Equal(pdf, _b.Body);
            // A non-numeric id is a bad request (400). A well-formed id with no document is not
            // found (404).
            Assert.Equal(400, _b.Get("Download.aspx?id=abc").Status);
            Assert.Equal(404, _b.Get("Download.aspx?id=999999999").Status);
        }

        [Fact]
        public void APrivateDocumentIsPreviewedAndDownloadedFromItsOwnersFolder()
        {
            // The document is added through the business layer and marked private directly in the
            // table, without the upload window.
            var doc = new DocumentBL().AddDocument(_folder.Id, Guid.NewGuid() + ".pdf", _user.Id, 1, "Privado");
            Site.Query("UPDATE Documents SET IsPrivate = 1 WHERE Id = @p1", doc.Id);
            // Private files are read from UserFilesBasePath, under the owner's id and the folder's
            // path, using the stored Filename as is. Here that name already ends in .pdf.
            var dir = Path.Combine(ConfigurationManager.AppSettings["UserFilesBasePath"], _user.Id.ToString(), new HierarchyBL().GetHierarchyFilePath(_folder.Id));
            Directory.CreateDirectory(dir);
            var pdf = Pdf(1, "privado");
            File.WriteAllBytes(Path.Combine(dir, doc.Filename), pdf);
            Assert.Equal(pdf, _b.Get("Preview.aspx?id=" + doc.Id).Body);
            Assert.Equal(pdf, _b.Get("Download.aspx?id=" + doc.Id).Body);

            // A manual .txt document checks that preview answers with a text content type, not
            // only with PDF.
            var note = new DocumentBL().AddManualDocument(_folder.Id, Guid.NewGuid() + ".txt", _user.Id, "Nota.txt");
            Site.Query("UPDATE Documents SET IsPrivate = 1 WHERE Id = @p1", note.Id);
            File.WriteAllText(Path.Combine(dir, note.Filename), "hola");
            Assert.StartsWith("text/plain", _b.Get("Preview.aspx?id=" + note.Id).ContentType);
        }

        [Fact]
        public void RenamingADocumentAndAFolderRefusesEmptyNames()
        {
            var id = Upload(_folder.Id, "Viejo.pdf", Pdf(1, "viejo"));
            _b.Get("RenameDocumentWindow.aspx?DocumentId=" + id);
            Assert.Contains("value=\"Viejo.pdf\"", _b.Html);
            // A name made only of spaces counts as empty, and the form stays open with its
            // message.
            _b.Post(("txtUserFilename", "  "), ("btnSave", "Guardar"));
            Assert.Contains("El nombre del archivo no puede estar vacío.", _b.Html);
            _b.Post(("txtUserFilename", "Nuevo.pdf"), ("btnSave", "Guardar"));
            Assert.Contains("closeFromChild", _b.Html);
            Assert.Equal("Nuevo.pdf", Site.Scalar("SELECT UserFilename FROM Documents WHERE Id = @p1", id));

            _b.Get("RenameFolderWindow.aspx?HierarchyId=" + _folder.Id);
            Assert.Contains("value=\"Expedientes\"", _b.Html);
            _b.Post(("txtFolderName", ""), ("btnSave", "Guardar"));
            Assert.Contains("El nombre no puede estar vacío.", _b.Html);
            _b.Post(("txtFolderName", "Correspondencia"), ("btnSave", "Guardar"));
            Assert.Contains("closeFromChild", _b.Html);
            Assert.Equal("Correspondencia", Site.Scalar("SELECT Name FROM Hierarchies WHERE Id = @p1", _folder.Id));
            // The renamed folder shows under its caja and is still linked to its rename window.
            Assert.Contains("Correspondencia", Open(_b, _caja.Id).Html);
            Assert.Contains("RenameFolderWindow.aspx?HierarchyId=" + _folder.Id, _b.Html);
        }

        [Fact]
        public void MergingTwoPdfsMakesOneDocumentWithAllPagesAndText()
        {
            var a = Upload(_folder.Id, "A.pdf", Pdf(2, "a"));
            var b = Upload(_folder.Id, "B.pdf", Pdf(3, "b"));
            // C's stored file is deleted here, from DocumentBasePath, the folder path and Filename
            // plus .pdf. C therefore stays in the database with no file behind it.
            var lost = Upload(_folder.Id, "C.pdf", Pdf(1, "c"));
            File.Delete(Path.Combine(ConfigurationManager.AppSettings["DocumentBasePath"], new HierarchyBL().GetHierarchyFilePath(_folder.Id), Site.Scalar("SELECT Filename FROM Documents WHERE Id = @p1", lost) + ".pdf"));
            // OCR text is set on A and B only, so the merge can be checked for joining their text
            // in order.
            new DocumentBL().UpdateOcrText(a, "texto a");
            new DocumentBL().UpdateOcrText(b, "texto b");
            Open(_b, _folder.Id);
            Assert.Contains("class=\"doc-check\" value=\"" + b + "\"", _b.Html);
            Assert.Contains("MergePDF.aspx?DocumentIds=", _b.Html);

            // Another UA's user can't merge them.
            var (browser, caja) = Stranger();
            browser.Get("MergePDF.aspx?DocumentIds=" + a + "," + b);
            browser.Post(("txtFilename", "Ajeno"), ("ddlFolder", caja.Id.ToString()), ("chkDeleteOriginals", "on"), ("btnMerge", "Unir"));
            Assert.Contains("No se encontraron suficientes documentos.", browser.Html);
            Assert.Equal(2, Count("Documents", "Id IN (@p1, @p2)", a, b));

            // The document whose file is missing is neither merged nor deleted.
            _b.Get("MergePDF.aspx?DocumentIds=" + a + "," + b + "," + lost);
            // The window counts all three ids before merging, including the one whose file is
            // gone.
            Assert.Contains("lblDocCount\">3<", _b.Html);
            _b.Post(("txtFilename", "Unido"), ("ddlFolder", _caja.Id.ToString()), ("chkDeleteOriginals", "on"), ("btnMerge", "Unir"));
            Assert.Contains("PDF creado exitosamente: Unido.pdf", _b.Html);

            // The caja held no documents before, so Single fails unless exactly one merged
            // document landed there.
            var merged = Site.Query("SELECT Id, UserFilename, OCRText FROM Documents WHERE HierarchyId = @p1", _caja.Id).Rows.Cast<DataRow>().Single();
            Assert.Equal("Unido.pdf", merged["UserFilename"]);
            // The merged text is A's text, then whitespace, then B's text.
            Assert.Matches(@"^texto a\s+texto b$", Convert.ToString(merged["OCRText"]));
            Assert.Equal(0, Count("Documents", "Id IN (@p1, @p2)", a, b));
            Assert.Equal(1, Count("Documents", "Id = @p1", lost));
            // Two pages from A and three from B make five. C adds none.
            Assert.Equal(5, PageCount(_b.Get("Download.aspx?id=" + merged["Id"]).Body));
        }

        [Fact]
        public void OnlyTheCreatorDeletesADocumentAndAFolderWithItsContents()
        {
            // The subfolder with its own document is listed first in the folder, so row 1 is
            // Anexos and row 2 is Fuera.pdf.
            var sub = new HierarchyBL().AddHierarchy("Anexos", 2, _folder.Id, _user.Id, _ua.Id);
            var inner = Upload(sub.Id, "Dentro.pdf", Pdf(1, "dentro"));
            var doc = Upload(_folder.Id, "Fuera.pdf", Pdf(1, "fuera"));

            // A colleague in the same unit sees the document but gets no delete links.
            var colleague = Site.NewUser(_ua.Siglas, "CONSULTA");
            var other = Open(new Browser().Login(colleague.Username, colleague.Password), _folder.Id);
            Assert.Contains("Fuera.pdf", other.Html);
            Assert.DoesNotContain("lnkDelete", other.Html);

            Open(_b, _folder.Id).PostBack(Row(2, "lnkDeleteDocument"));
            Assert.Equal(0, Count("Documents", "Id = @p1", doc));
            Assert.DoesNotContain("Fuera.pdf", _b.Html);
            // A fresh login confirms that the deleted document's id now downloads as not found.
            Assert.Equal(404, new Browser().Login(_user.Username, _user.Password).Get("Download.aspx?id=" + doc).Status);

            // Deleting the subfolder also removes the document inside it, which leaves the folder
            // empty.
            _b.PostBack(Row(1, "lnkDeleteFolder"));
            Assert.Equal(0, Count("Hierarchies", "Id = @p1", sub.Id));
            Assert.Equal(0, Count("Documents", "Id = @p1", inner));
            Assert.Contains("Esta carpeta está vacía.", _b.Html);
        }
    }
}
