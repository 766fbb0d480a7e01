/*
 * Runs Search.aspx end to end against the live site. A static constructor builds one folder and
 * several documents through the BL, with known OCR text and a tag. Each test then posts a query
 * through the Search helper and inspects the returned HTML. Unique prefixes keep these records
 * apart from other data, so assertions can look for exact ids and names. Results are found by each
 * document's id written as eight digits. Grid commands and the preview frame are read out of the
 * page with regular expressions and then posted back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PELBENEX.BL;
using PELBENEX.DA;
using Xunit;

namespace PELBENEX.Tests
{
    /// <summary>Search.aspx (issue 9): folders and documents with OCR text and tags made through the BL.</summary>
    public class SearchTests
    {
        /// <summary>
        /// Id passed to the BL as the acting user and owner for the shared fixtures.
        /// </summary>
        const int Admin = 1;
        /// <summary>
        /// Each value is a prefix plus eight hex characters, so a search for it can only match
        /// records this class made.
        /// </summary>
        static readonly string Word = Site.Unique("pal"), TagName = Site.Unique("etq"), Walk = Site.Unique("pas");
        static readonly string FolderName = Site.Unique("Caja"), FileName = Site.Unique("ActaMixta") + ".pdf";
        static readonly Hierarchies Folder;
        static readonly Documents OcrDoc, TaggedDoc, TagInTextDoc;
        static readonly Documents[] WalkDocs;

        /// <summary>
        /// Runs once before the first test. Site.Init is called first so the site's configuration
        /// is applied before any BL call reaches the database.
        /// </summary>
        static SearchTests()
        {
            Site.Init();
            Folder = new HierarchyBL().AddHierarchy(FolderName, 1, null, Admin, 1);
            OcrDoc = NewDoc(Folder, Admin, "texto del oficio con " + Word.ToUpper() + " al centro", FileName);
            // TaggedDoc carries the tag but its text lacks the tag name; TagInTextDoc has the name
            // in its text but no tag. The tag-filter test depends on that split.
            TaggedDoc = NewDoc(Folder, Admin, "sin coincidencias");
            new DocumentBL().AddTagsToDocument(TaggedDoc.Id, new List<string> { TagName }, Admin);
            TagInTextDoc = NewDoc(Folder, Admin, "menciona " + TagName + " en el texto");
            // Three documents sharing one word give the preview test a result list long enough to
            // step forward twice.
            WalkDocs = Enumerable.Range(0, 3).Select(i => NewDoc(Folder, Admin, Walk + " hoja " + i)).ToArray();
        }

        /// <summary>
        /// Creates the document with a fresh GUID as its second argument and then stores the OCR
        /// text, so the document can be searched by that text.
        /// </summary>
        static Documents NewDoc(Hierarchies folder, int userId, string ocr, string userFilename = "doc.pdf")
        {
            var bl = new DocumentBL();
            var doc = bl.AddManualDocument(folder.Id, Guid.NewGuid().ToString(), userId, userFilename);
            bl.UpdateOcrText(doc.Id, ocr);
            return doc;
        }

        /// <summary>
        /// Loads a fresh Search.aspx first, so the form fields come from a clean page rather than a
        /// previous result.
        /// </summary>
        static Browser Search(Browser b, string query, string tagMode = null)
        {
            b.Get("Search.aspx");
            var fields = new List<(string, string)> { (b.Name("txtSearchQuery"), query), (b.Name("btnSearch"), "Buscar") };
            if (tagMode != null)
            {
                // The checkbox is first posted back checked, as its own event target. The radio
                // list's name is looked up only after that, on the page the postback returned.
                // Both are then resent with the query.
                var chk = b.Name("chkFilterByTag");
                b.PostBack(chk, "", (chk, "on"));
                fields.Add((chk, "on"));
                fields.Add((b.Name("rblTagSearchOptions"), tagMode));
            }
            return b.Post(fields.ToArray());
        }

        /// <summary>
        /// Ids appear in results as eight zero-padded digits, e.g. 42 as 00000042.
        /// </summary>
        static bool Shows(Browser b, Documents d) => b.Html.Contains(d.Id.ToString("D8"));

        /// <summary>
        /// Finds the row-th __doPostBack call whose target ends in $id, with the quote written
        /// plainly or as &amp;#39;. Returns that target for PostBack, and throws when there are
        /// fewer matches.
        /// </summary>
        static string Command(Browser b, string id, int row = 0) =>
            Regex.Matches(b.Html, @"__doPostBack\((?:'|&#39;)([^'&]*\$" + id + @")(?:'|&#39;)")[row].Groups[1].Value;

        /// <summary>
        /// Returns the id in the preview iframe's src, or an empty string when no such iframe is on
        /// the page.
        /// </summary>
        static string PreviewId(Browser b) => Regex.Match(b.Html, @"<iframe[^>]*src=""Preview\.aspx\?id=(\d+)""").Groups[1].Value;

        [Fact]
        public void FindsFolderByName()
        {
            // The query is sent in lower case, and the page must also show the word Carpeta beside
            // the name.
            var b = Search(Site.Admin(), FolderName.ToLower());
            Assert.Contains("Carpeta", b.Html);
            Assert.Contains(FolderName, b.Html);
        }

        [Fact]
        public void FindsOcrTextWithHighlightedSnippet()
        {
            var b = Search(Site.Admin(), Word);
            Assert.True(Shows(b, OcrDoc));
            Assert.Contains("<span class='highlight'>" + Word + "</span>", b.Html);
            Assert.Contains("oficio con", b.Html);
            Assert.Contains(FolderName, b.Html);
        }

        [Fact]
        public void FindsDocumentById()
        {
            // The query is the bare id, without the eight-digit padding used in the results.
            Assert.True(Shows(Search(Site.Admin(), OcrDoc.Id.ToString()), OcrDoc));
        }

        [Fact]
        public void FindsFileNameWhateverItsCase()
        {
            var b = Search(Site.Admin(), FileName.ToUpper());
            Assert.True(Shows(b, OcrDoc));
            Assert.Contains(FileName, b.Html);
        }

        [Fact]
        public void TagFilterOnlyAndAlso()
        {
            // Only must find the tag on TaggedDoc but not the text in TagInTextDoc, and Also must
            // find both. With no tag mode only text matches, so TaggedDoc, whose text lacks the
            // tag name, is absent.
            var only = Search(Site.Admin(), TagName, "Only");
            Assert.True(Shows(only, TaggedDoc));
            Assert.Contains(">" + TagName + "<", only.Html);
            Assert.False(Shows(only, TagInTextDoc));
            var also = Search(Site.Admin(), TagName, "Also");
            Assert.True(Shows(also, TaggedDoc));
            Assert.True(Shows(also, TagInTextDoc));
            var none = Search(Site.Admin(), TagName);
            Assert.False(Shows(none, TaggedDoc));
            Assert.True(Shows(none, TagInTextDoc));
        }

        [Fact]
        public void ShowsOnlyVisibleUAsAndOwnPrivateDocuments()
        {
            var word = Site.Unique("vis");
            var ua1 = UnidadAdministrativaBL.AddUnidad(Site.Unique("Unidad"), "U1", Site.Unique("S"), 0, null);
            var ua2 = UnidadAdministrativaBL.AddUnidad(Site.Unique("Unidad"), "U2", Site.Unique("S"), 0, null);
            var x = Site.NewUser(ua1.Siglas, "CONSULTA");
            var y = Site.NewUser(ua2.Siglas, "CONSULTA");
            var hierarchyBL = new HierarchyBL();
            // X owns a folder and document in the first UA and Y one in the second, both with the
            // same fresh word.
            var ownPrivate = NewDoc(hierarchyBL.AddHierarchy(Site.Unique("Caja"), 1, null, x.Id, ua1.Id), x.Id, word);
            // Privacy is set straight in the database, since NewDoc takes no such option.
            Site.Query("UPDATE Documents SET IsPrivate = 1 WHERE Id = @p1", ownPrivate.Id);
            var otherUA = NewDoc(hierarchyBL.AddHierarchy(Site.Unique("Caja"), 1, null, y.Id, ua2.Id), y.Id, word);

            // X must see its own private document but not the other UA's. The administrator must
            // see the other UA's document but not X's private one.
            var asX = Search(new Browser().Login(x.Username, x.Password), word);
            Assert.True(Shows(asX, ownPrivate));
            Assert.False(Shows(asX, otherUA));
            var asAdmin = Search(Site.Admin(), word);
            Assert.True(Shows(asAdmin, otherUA));
            Assert.False(Shows(asAdmin, ownPrivate));
        }

        [Fact]
        public void EmptyQueryShowsNoResults()
        {
            // A whitespace-only query must still return 200 and the empty-result text, with no
            // preview links.
            var b = Search(Site.Admin(), "   ");
            Assert.Equal(200, b.Status);
            Assert.DoesNotContain("lnkPreview", b.Html);
            Assert.Contains("Sin resultados", b.Html);
        }

        [Fact]
        public void PreviewWalksPrevAndNext()
        {
            var b = Search(Site.Admin(), Walk);
            // The expected order is read from where each id first appears in the result HTML, so
            // the test holds whatever order the page sorts by.
            var order = WalkDocs.OrderBy(d => b.Html.IndexOf(d.Id.ToString("D8"), StringComparison.Ordinal)).Select(d => d.Id.ToString()).ToList();
            // The first lnkPreview opens the first result, which has no Prev button. Two Next
            // steps reach the last, which has no Next, and Prev goes back one.
            b.PostBack(Command(b, "lnkPreview"));
            Assert.Equal(order[0], PreviewId(b));
            Assert.DoesNotContain("btnPrev", b.Html);
            b.PostBack(Command(b, "btnNext"));
            Assert.Equal(order[1], PreviewId(b));
            b.PostBack(Command(b, "btnNext"));
            Assert.Equal(order[2], PreviewId(b));
            Assert.DoesNotContain("btnNext", b.Html);
            b.PostBack(Command(b, "btnPrev"));
            Assert.Equal(order[1], PreviewId(b));
        }

        [Fact]
        public void DownloadsAResult()
        {
            // Writes a small file under the configured base path and the folder's path, named
            // after the document's Filename plus .pdf, so Download.aspx has content to return.
            var path = Path.Combine(ConfigurationManager.AppSettings["DocumentBasePath"], new HierarchyBL().GetHierarchyFilePath(Folder.Id), OcrDoc.Filename + ".pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 prueba " + Word);
            File.WriteAllBytes(path, bytes);

            var b = Search(Site.Admin(), FileName);
            // The postback must answer with a 302 to Download.aspx for that id. Browser does not
            // follow redirects, so the test requests that page itself and compares the bytes.
            b.PostBack(Command(b, "lnkDownload"));
            Assert.Equal(302, b.Status);
            Assert.EndsWith("Download.aspx?id=" + OcrDoc.Id, b.Location);
            b.Get("Download.aspx?id=" + OcrDoc.Id);
            Assert.Equal(bytes, b.Body);
        }

        [Fact]
        public void EachSearchLogsBusqueda()
        {
            // A fresh query makes the count exact: one search must write exactly one BUSQUEDA log
            // whose RelatedData is Query: followed by the query.
            var query = Site.Unique("log");
            Search(Site.Admin(), query);
            Assert.Equal(1, Convert.ToInt32(Site.Scalar(
                "SELECT COUNT(*) FROM Logs l JOIN Events e ON e.Id = l.EventId WHERE e.Name = 'BUSQUEDA' AND l.RelatedData = @p1", "Query: " + query)));
        }
    }
}
