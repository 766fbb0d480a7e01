/*
 * Exercises the list and sharing pages through a Browser. Each test builds its own Data: an owner
 * and a friend in ADM-SIS, a caja with a subfolder, two documents in the caja and one in the
 * subfolder, each backed by a small file. Names hold <, > and &, so every check also covers HTML
 * encoding. Command finds postback targets in the rendered links. Tests set up lists or shares
 * through the business layer or the windows, then check both the page and the rows in Lists,
 * ListDocumentXREF, SharedDocuments and SharedHierarchies.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PELBENEX.BL;
using PELBENEX.DA;
using Xunit;

namespace PELBENEX.Tests
{
    /// <summary>Lists and sharing pages (issue 8), each test with its own two users, folder, subfolder and PDFs.</summary>
    public class ListsAndSharingTests
    {
        class Data
        {
            /// <summary>
            /// Field initializers run before the constructor body, so Owner exists by the time the
            /// folders and documents are created.
            /// </summary>
            public Users Owner = Site.NewUser("ADM-SIS", "CONSULTA"), Friend = Site.NewUser("ADM-SIS", "CONSULTA");
            public Hierarchies Folder, Sub;
            public Documents Doc1, Doc2, SubDoc;

            public Data()
            {
                var h = new HierarchyBL();
                // The caja is level 1 in unit 1 and the subfolder is level 2 under it; the owner
                // creates both.
                Folder = h.AddHierarchy(Site.Unique("Caja <Actas & anexos> "), 1, null, Owner.Id, 1);
                Sub = h.AddHierarchy(Site.Unique("Sub"), 2, Folder.Id, Owner.Id, 1);
                Doc1 = NewDoc(Folder, "Uno"); Doc2 = NewDoc(Folder, "Dos"); SubDoc = NewDoc(Sub, "Sub");
            }

            Documents NewDoc(Hierarchies folder, string name)
            {
                // Filename is a bare GUID, while UserFilename carries markup characters and ends
                // in .pdf.
                var doc = new DocumentBL().AddManualDocument(folder.Id, Guid.NewGuid().ToString(), Owner.Id, Site.Unique(name + " <b>&</b> ") + ".pdf");
                var dir = Path.Combine(ConfigurationManager.AppSettings["DocumentBasePath"], new HierarchyBL().GetHierarchyFilePath(folder.Id));
                Directory.CreateDirectory(dir);
                // The file is not a real PDF, but it holds the document's user filename. That lets
                // the viewer tests find the name in the body they receive.
                File.WriteAllText(Path.Combine(dir, doc.Filename + ".pdf"), "%PDF-1.4\n% " + doc.UserFilename + "\n%%EOF\n");
                return doc;
            }
        }

        static Browser As(Users u) => new Browser().Login(u.Username, u.Password);

        /// <summary>A stored name as the page shows it.</summary>
        static string Html(string name) => System.Net.WebUtility.HtmlEncode(name);

        /// <summary>The postback target of the row-th link whose id ends with the given one.</summary>
        static string Command(Browser b, string id, int row = 0) =>
            Regex.Matches(b.Html, @"__doPostBack\(&#39;([^&]*\$" + id + @")&#39;")[row].Groups[1].Value;

        static int ListId(string name) => Convert.ToInt32(Site.Scalar("SELECT Id FROM Lists WHERE Name = @p1", name));

        /// <summary>
        /// COUNT comes back as a long, hence the cast.
        /// </summary>
        static long InList(string name) =>
            (long)Site.Scalar("SELECT COUNT(*) FROM ListDocumentXREF x JOIN Lists l ON l.Id = x.ListId WHERE l.Name = @p1", name);

        [Fact]
        public void ADocumentGoesToANewListAndToAnExistingOne()
        {
            var d = new Data();
            var b = As(d.Owner);
            string name = Site.Unique("Lista");
            b.Get("AddToListWindow.aspx?DocumentId=" + d.Doc1.Id);
            Assert.Contains("El documento no está en ninguna lista.", b.Html);
            // Creating a list from the window adds the document and shows the list at once.
            b.Post(("txtNewListName", name), ("txtNewListDescription", "Prueba"), ("btnCreateAndAdd", "Crear y agregar"));
            Assert.Contains("<span>" + name + "</span>", b.Html);
            Assert.DoesNotContain("pNoLists", b.Html);

            b.Get("AddToListWindow.aspx?DocumentId=" + d.Doc2.Id);
            Assert.Contains(">" + name + "</option>", b.Html);
            // The existing list, picked by id in the drop-down, takes Doc2, giving two rows in the
            // list.
            b.Post(("ddlUserLists", ListId(name).ToString()), ("btnAddToList", "Agregar"));
            Assert.Contains("<span>" + name + "</span>", b.Html);
            Assert.Equal(2L, InList(name));

            // Remove acts on Doc2, the document the window is open for, and leaves Doc1 in place.
            b.PostBack(Command(b, "lnkRemove"));
            Assert.Contains("El documento no está en ninguna lista.", b.Html);
            Assert.Equal(1L, InList(name));

            // Another user's list is shown, and its Quitar leaves it as it is.
            string friends = Site.Unique("Lista <de Ana> ");
            // A list of the friend's holding Doc2 is shown to the owner, but the owner's Quitar
            // must not take Doc2 out of it.
            new ListBL().CreateListAndAddDocument(friends, "", d.Doc2.Id, d.Friend.Id);
            Assert.Contains("<span>" + Html(friends) + "</span>", b.Get("AddToListWindow.aspx?DocumentId=" + d.Doc2.Id).Html);
            b.PostBack(Command(b, "lnkRemove"));
            Assert.Equal(1L, InList(friends));
        }

        [Fact]
        public void AFolderWithItsSubfolderGoesToANewListAndToAnExistingOne()
        {
            var d = new Data();
            var b = As(d.Owner);
            string created = Site.Unique("Lista"), existing = Site.Unique("Lista");
            // The existing list already holds Doc1, which is in the folder.
            new ListBL().CreateListAndAddDocument(existing, "", d.Doc1.Id, d.Owner.Id);

            b.Get("AddToListWindow.aspx?HierarchyId=" + d.Folder.Id);
            Assert.DoesNotContain("sectionCurrentLists", b.Html);
            b.Post(("txtNewListName", created), ("btnCreateAndAdd", "Crear y agregar"));
            // Adding the folder takes Doc1 and Doc2 plus SubDoc from the subfolder, three
            // documents in all.
            Assert.Contains("Lista creada con 3 documento(s).", b.Html);
            Assert.Equal(3L, InList(created));

            // Only Doc2 and SubDoc are new to the existing list, so 2 are added and the list ends
            // with 3, not 4.
            b.Post(("ddlUserLists", ListId(existing).ToString()), ("btnAddToList", "Agregar"));
            Assert.Contains("2 documento(s) agregado(s) a la lista.", b.Html);
            Assert.Equal(3L, InList(existing));
        }

        [Fact]
        public void ListViewerShowsPreviewsRemovesAndDeletes()
        {
            var d = new Data();
            string name = Site.Unique("Lista");
            var bl = new ListBL();
            string friends = Site.Unique("Lista");
            // The friend's list also holds Doc1, to check that removing Doc1 from the owner's list
            // leaves the friend's list intact.
            bl.CreateListAndAddDocument(friends, "", d.Doc1.Id, d.Friend.Id);
            var list = bl.CreateListAndAddDocument(name, "Mi descripción", d.Doc1.Id, d.Owner.Id);
            bl.AddDocumentToList(d.Doc2.Id, list.Id, d.Owner.Id);

            var b = As(d.Owner).Get("ListViewer.aspx");
            Assert.Contains(name, b.Html);
            Assert.Contains(Html(d.Doc1.UserFilename), b.Html);
            Assert.Contains(Html(d.Doc2.UserFilename), b.Html);
            Assert.Contains("Esta lista contiene 2 documento(s).", b.Html);
            Assert.DoesNotContain("previewFrame", b.Html);

            // Rows count from 0, so row 1 is Doc2. Previewing it shows it in the pane with its
            // encoded name.
            b.PostBack(Command(b, "lnkPreview", 1));
            Assert.Contains("src=\"Preview.aspx?id=" + d.Doc2.Id + "\"", b.Html);
            Assert.Contains("lblPreviewDocName\">" + Html(d.Doc2.UserFilename) + "<", b.Html);

            // Row 0 is Doc1, and only the owner's list loses it.
            b.PostBack(Command(b, "lnkRemove", 0));
            Assert.DoesNotContain(Html(d.Doc1.UserFilename), b.Html);
            Assert.Contains("Esta lista contiene 1 documento(s).", b.Html);
            Assert.Equal(1L, InList(name));
            Assert.Equal(1L, InList(friends));

            // Deleting keeps the Lists row but clears ActiveFlag, and the list's document links
            // are removed.
            b.PostBack(Command(b, "btnDeleteList"));
            Assert.DoesNotContain(name, b.Html);
            Assert.Contains("No tiene listas.", b.Html);
            Assert.False((bool)Site.Scalar("SELECT ActiveFlag FROM Lists WHERE Id = @p1", list.Id));
            Assert.Equal(0L, InList(name));
        }

        [Fact]
        public void ADocumentAndAFolderAreSharedWithTheLinkShown()
        {
            var d = new Data();
            var b = As(d.Owner);
            var other = As(Site.NewUser("ADM-SIS", "CONSULTA"));
            // The same checks run once for a document and once for a folder. Each tuple gives the
            // window, viewer page, share table, key column and id.
            foreach (var (window, viewer, table, key, id) in new[] {
                ("ShareDocumentWindow.aspx?DocumentId=", "SharedDocumentViewer.aspx?ID=", "SharedDocuments", "DocumentId", d.Doc1.Id),
                ("ShareHierarchyWindow.aspx?HierarchyId=", "SharedHierarchyViewer.aspx?ID=", "SharedHierarchies", "HierarchyId", d.Folder.Id) })
            {
                b.Get(window + id);
                // Before sharing, the friend is offered in the user drop-down.
                Assert.Contains("<option value=\"" + d.Friend.Id + "\">" + d.Friend.FullName + "</option>", b.Html);
                b.Post(("ddlUsers", d.Friend.Id.ToString()), ("btnShare", "Compartir"));
                // The stored share link must appear in the viewer URL shown, and the friend must
                // leave the drop-down.
                var link = (string)Site.Scalar($"SELECT ShareLink FROM {table} WHERE {key} = @p1 AND UserId = @p2", id, d.Friend.Id);
                Assert.Contains(viewer + link + "\"", b.Html);
                Assert.Contains(d.Friend.FullName, b.Html);
                Assert.DoesNotContain("<option value=\"" + d.Friend.Id + "\"", b.Html);

                // A user who did not share the item posts the remove, and the share survives. The
                // owner's remove deletes it and returns the friend to the drop-down.
                other.Get(window + id).PostBack(Command(other, "lnkRemove"));
                Assert.Equal(1L, (long)Site.Scalar($"SELECT COUNT(*) FROM {table} WHERE {key} = @p1", id));
                b.PostBack(Command(b, "lnkRemove"));
                Assert.Equal(0L, (long)Site.Scalar($"SELECT COUNT(*) FROM {table} WHERE {key} = @p1", id));
                Assert.Contains("value=\"" + d.Friend.Id + "\">" + d.Friend.FullName, b.Html);
            }
        }

        [Fact]
        public void TheRecipientSeesTheSharesAndOpensTheDocumentByLinkOthersCannot()
        {
            var d = new Data();
            var share = new ShareBL();
            var doc = share.ShareDocument(d.Doc1.Id, d.Owner.Id, d.Friend.Id);
            var folder = share.ShareHierarchy(d.Folder.Id, d.Owner.Id, d.Friend.Id);

            var b = As(d.Friend).Get("SharedDocumentsPage.aspx");
            // The document link opens in a new tab while the folder link opens in place. Both show
            // encoded names.
            Assert.Contains("SharedDocumentViewer.aspx?ID=" + doc.ShareLink + "' target=\"_blank\">" + Html(d.Doc1.UserFilename) + "<", b.Html);
            Assert.Contains("SharedHierarchyViewer.aspx?ID=" + folder.ShareLink + "'>" + Html(d.Folder.Name) + "<", b.Html);
            Assert.Contains(d.Owner.FullName, b.Html);
            Assert.Contains(Html(d.Folder.Name), b.Get("SharedHierarchiesPage.aspx").Html);

            b.Get("SharedDocumentViewer.aspx?ID=" + doc.ShareLink);
            Assert.Equal(200, b.Status);
            Assert.Equal("application/pdf", b.ContentType);
            // The viewer sends the stored file, whose text includes the user filename.
            Assert.Contains(d.Doc1.UserFilename, b.Html);

            // A third user holding the right link gets 403. An unknown GUID gets 403 with the
            // expired-link message.
            var other = As(Site.NewUser("ADM-SIS", "CONSULTA")).Get("SharedDocumentViewer.aspx?ID=" + doc.ShareLink);
            Assert.Equal(403, other.Status);
            Assert.Contains("No tiene permiso para ver este documento.", other.Html);

            b.Get("SharedDocumentViewer.aspx?ID=" + Guid.NewGuid());
            Assert.Equal(403, b.Status);
            Assert.Contains("el enlace ha expirado", b.Html);
        }

        [Fact]
        public void TheFolderLinkListsItsDocumentsAndOpensEach()
        {
            var d = new Data();
            var link = new ShareBL().ShareHierarchy(d.Folder.Id, d.Owner.Id, d.Friend.Id).ShareLink;

            var b = As(d.Friend).Get("SharedHierarchyViewer.aspx?ID=" + link);
            Assert.Contains("lblFolderName\">" + Html(d.Folder.Name) + "<", b.Html);
            Assert.Contains("lblSharedBy\">" + d.Owner.FullName + "<", b.Html);
            foreach (var doc in new[] { d.Doc1, d.Doc2 })
            {
                // Each document in the shared folder is reached through the folder's link plus its
                // DocId.
                var href = "SharedDocumentViewer.aspx?ID=" + link + "&DocId=" + doc.Id;
                Assert.Contains(href + "' target=\"_blank\">" + Html(doc.UserFilename) + "<", b.Html);
                var file = As(d.Friend).Get(href);
                Assert.Equal("application/pdf", file.ContentType);
                Assert.Contains(doc.UserFilename, file.Html);
            }

            var other = As(Site.NewUser("ADM-SIS", "CONSULTA")).Get("SharedHierarchyViewer.aspx?ID=" + link);
            Assert.Equal(403, other.Status);
            Assert.Contains("No tiene permiso para ver esta carpeta.", other.Html);
        }

        [Fact]
        public void TheOwnerSeesWhatTheySharedAndUnshares()
        {
            var d = new Data();
            var share = new ShareBL();
            var doc = share.ShareDocument(d.Doc1.Id, d.Owner.Id, d.Friend.Id);
            share.ShareHierarchy(d.Folder.Id, d.Owner.Id, d.Friend.Id);

            var b = As(d.Owner).Get("SharedByMePage.aspx");
            Assert.Contains(Html(d.Doc1.UserFilename), b.Html);
            Assert.Contains(Html(d.Folder.Name), b.Html);
            Assert.Contains(d.Friend.FullName, b.Html);

            // The $ in the repeater name is escaped because Command builds a regex. ctl01 is the
            // first row of each repeater.
            b.PostBack(Command(b, "rptSharedDocuments\\$ctl01\\$lnkUnshare"));
            Assert.Contains("No ha compartido documentos.", b.Html);
            Assert.Contains(Html(d.Folder.Name), b.Html);
            b.PostBack(Command(b, "rptSharedHierarchies\\$ctl01\\$lnkUnshare"));
            Assert.Contains("No ha compartido carpetas.", b.Html);
            // After both unshares, no share rows made by the owner remain.
            Assert.Equal(0L, (long)Site.Scalar("SELECT COUNT(*) FROM SharedDocuments WHERE CreatedBy = @p1", d.Owner.Id)
                + (long)Site.Scalar("SELECT COUNT(*) FROM SharedHierarchies WHERE CreatedBy = @p1", d.Owner.Id));

            var friend = As(d.Friend).Get("SharedDocumentsPage.aspx");
            Assert.Contains("No hay carpetas compartidas con usted.", friend.Html);
            Assert.Contains("No hay documentos compartidos con usted.", friend.Html);
            // Once unshared, the friend's old document link is refused.
            Assert.Equal(403, friend.Get("SharedDocumentViewer.aspx?ID=" + doc.ShareLink).Status);
        }
    }
}
