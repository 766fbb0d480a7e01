/*
 * Merges two or more stored PDF documents, chosen through the DocumentIds query string, into one
 * new document in a folder the user picks. On first load the ids are parsed and kept in ViewState
 * for the postback, and the folder dropdown is filled with folders created by users of the same
 * administrative unit. The merge click reloads the documents and keeps those the user can see in
 * their folder and whose files exist. It joins their pages with iTextSharp into a GUID-named file
 * and saves a new Documents row with the combined OCR text. It can then delete the originals along
 * with their links. Outcomes and errors go to lblStatus.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class MergePDFWindow : System.Web.UI.Page
    {
        /// <summary>
        /// Returns 0 when there is no session. Both handlers treat 0 as no logged-in user and do
        /// nothing.
        /// </summary>
        private int UserId
        {
            get { return Session["UserId"] != null ? (int)Session["UserId"] : 0; }
        }

        /// <summary>
        /// The id list survives postbacks in ViewState. When it is absent, the getter returns a new
        /// empty list, so callers see zero ids rather than null.
        /// </summary>
        private List<int> DocumentIds
        {
            get
            {
                if (ViewState["DocumentIds"] != null)
                    return (List<int>)ViewState["DocumentIds"];
                return new List<int>();
            }
            set { ViewState["DocumentIds"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a session the page renders with no message and an empty dropdown.
            if (UserId == 0)
                return;

            if (!IsPostBack)
            {
                string docIdsParam = Request.QueryString["DocumentIds"];

                if (string.IsNullOrEmpty(docIdsParam))
                {
                    lblStatus.Text = "No se seleccionaron documentos.";
                    lblStatus.CssClass = "status-label status-error";
                    btnMerge.Enabled = false;
                    return;
                }

                // Non-numeric pieces are dropped and the rest sorted ascending: '7,x,3' becomes
                // [3, 7]. Repeated ids are kept.
                var ids = docIdsParam.Split(',')
                    .Where(s => int.TryParse(s, out _))
                    .Select(s => int.Parse(s))
                    .OrderBy(id => id)
                    .ToList();

                // Fewer than two valid ids disable the merge button, and nothing is stored in
                // ViewState.
                if (ids.Count < 2)
                {
                    lblStatus.Text = "Seleccione al menos 2 documentos para unir.";
                    lblStatus.CssClass = "status-label status-error";
                    btnMerge.Enabled = false;
                    return;
                }

                DocumentIds = ids;
                lblDocCount.Text = ids.Count.ToString();
                PopulateFolderDropdown();
            }
        }

        private void PopulateFolderDropdown()
        {
            var hierarchyBL = new HierarchyBL();
            // Folders created by any user that UserBL.GetUserIdsInSameUA returns for the current
            // user are offered as destinations.
            var userIdsInUA = UserBL.GetUserIdsInSameUA(UserId);

            using (pelbenexEntities db = new pelbenexEntities())
            {
                var hierarchies = db.Hierarchies
                    .Where(h => userIdsInUA.Contains(h.CreatedBy))
                    .OrderBy(h => h.Name)
                    .ToList();

                var items = new List<FolderDropdownItem>();
                foreach (var h in hierarchies)
                {
                    // The dropdown shows each folder's full path from HierarchyBL. The list is
                    // finally ordered by that path, and the stable sort keeps the name ordering
                    // only among equal paths.
                    string path = hierarchyBL.GetHierarchyPath(h.Id);
                    items.Add(new FolderDropdownItem { Id = h.Id, Path = path });
                }

                items = items.OrderBy(i => i.Path).ToList();

                // DataTextField and DataValueField name properties of FolderDropdownItem, so
                // renaming Path or Id breaks the binding.
                ddlFolder.DataSource = items;
                ddlFolder.DataTextField = "Path";
                ddlFolder.DataValueField = "Id";
                ddlFolder.DataBind();
            }
        }

        protected void btnMerge_Click(object sender, EventArgs e)
        {
            // The checks are repeated because the click arrives on a postback, where DocumentIds
            // comes back from ViewState.
            if (UserId == 0 || DocumentIds.Count < 2)
                return;

            int destinationHierarchyId;
            if (!int.TryParse(ddlFolder.SelectedValue, out destinationHierarchyId))
            {
                lblStatus.Text = "Seleccione una carpeta destino.";
                lblStatus.CssClass = "status-label status-error";
                return;
            }

            string newFilename = txtFilename.Text.Trim();
            if (string.IsNullOrEmpty(newFilename))
            {
                lblStatus.Text = "Ingrese un nombre para el archivo.";
                lblStatus.CssClass = "status-label status-error";
                return;
            }
            // 'informe' becomes 'informe.pdf', while 'a.PDF' is left as is because the test
            // ignores case.
            if (!newFilename.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                newFilename += ".pdf";

            bool deleteOriginals = chkDeleteOriginals.Checked;

            try
            {
                var docBL = new DocumentBL();
                var hierarchyBL = new HierarchyBL();

                // Get source documents sorted by ID (only those DocumentsView lists to the user in their folder)
                var sourceDocs = DocumentIds
                    .Select(id => docBL.GetDocumentById(id))
                    .Where(d => d != null && d.HierarchyId.HasValue && docBL.GetDocumentsByHierarchyId(d.HierarchyId.Value, UserId).Any(v => v.Id == d.Id))
                    .OrderBy(d => d.Id)
                    .ToList();

                // Each requested id is loaded and kept only if it has a folder and appears in that
                // folder's document list for this user, which serves as the access check.
                // Survivors are merged in ascending id order. With fewer than two, the click ends
                // before any file is touched.
                if (sourceDocs.Count < 2)
                {
                    lblStatus.Text = "No se encontraron suficientes documentos.";
                    lblStatus.CssClass = "status-label status-error";
                    return;
                }

                // DocumentBasePath holds non-private documents and is also where the merged file
                // is written. UserFilesBasePath holds private ones under a subfolder named after
                // the creator's id.
                string basePath = ConfigurationManager.AppSettings["DocumentBasePath"];
                string userFilesBase = ConfigurationManager.AppSettings["UserFilesBasePath"];

                // Collect source file paths
                var sourceFiles = new List<SourceFileInfo>();
                foreach (var doc in sourceDocs)
                {
                    string filePath;
                    if (doc.HierarchyId.HasValue)
                    {
                        string relativePath = hierarchyBL.GetHierarchyFilePath(doc.HierarchyId.Value);
                        // For UserFiles PDFs, the stored Filename already includes the extension
                        // so use it directly instead of appending ".pdf"
                        if (doc.IsPrivate.GetValueOrDefault())
                        {
                            // For a creator with id 12, the file is found at
                            // UserFilesBasePath\12\<folder path>\<Filename>.
                            filePath = Path.Combine(userFilesBase, doc.CreatedBy.ToString(), relativePath, doc.Filename);
                        }
                        else
                        {
                            filePath = Path.Combine(basePath, relativePath, doc.Filename + ".pdf");
                        }
                        // A document whose file is missing is skipped without a message. Only
                        // files found enter sourceFiles, which decides what gets merged and what
                        // gets deleted.
                        if (File.Exists(filePath))
                            sourceFiles.Add(new SourceFileInfo { DocId = doc.Id, FilePath = filePath });
                    }
                }

                if (sourceFiles.Count < 2)
                {
                    lblStatus.Text = "No se encontraron suficientes archivos PDF f&iacute;sicos.";
                    lblStatus.CssClass = "status-label status-error";
                    return;
                }

                // Generate new filename (GUID-based)
                string newDocFilename = Guid.NewGuid().ToString();

                // Get destination folder path
                string destRelativePath = hierarchyBL.GetHierarchyFilePath(destinationHierarchyId);
                // The merged file always goes under DocumentBasePath with a GUID name plus .pdf.
                // This matches how non-private documents are located above, since the new row is
                // saved with IsPrivate false. CreateDirectory does nothing if the folder already
                // exists.
                string destFullPath = Path.Combine(basePath, destRelativePath);
                Directory.CreateDirectory(destFullPath);
                string outputPath = Path.Combine(destFullPath, newDocFilename + ".pdf");

                // Merge PDFs with iTextSharp
                using (var fs = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    var document = new iTextSharp.text.Document();
                    // PdfCopy appends whole pages, file after file in sourceFiles order, each
                    // file's pages in their own order.
                    var copy = new PdfCopy(document, fs);
                    document.Open();

                    foreach (var sf in sourceFiles)
                    {
                        using (var reader = new PdfReader(sf.FilePath))
                        {
                            // iTextSharp numbers pages from 1.
                            for (int page = 1; page <= reader.NumberOfPages; page++)
                            {
                                copy.AddPage(copy.GetImportedPage(reader, page));
                            }
                        }
                    }

                    // Closing the document finishes and writes the PDF while the stream is still
                    // open inside the using block.
                    document.Close();
                }

                // Combine OCR text from all source docs
                var ocrBuilder = new StringBuilder();
                // OCR text is joined with a line break between non-empty entries, in ascending id
                // order. It is taken from every document in sourceDocs, including any whose file
                // was not found. If nothing is collected, OCRText is stored as null.
                foreach (var doc in sourceDocs)
                {
                    if (!string.IsNullOrEmpty(doc.OCRText))
                    {
                        if (ocrBuilder.Length > 0)
                            ocrBuilder.AppendLine();
                        ocrBuilder.Append(doc.OCRText);
                    }
                }

                // Inherit UA from destination folder — NOT the merging user's UA.
                var destHierarchy = hierarchyBL.GetHierarchyById(destinationHierarchyId);
                // Null when the destination folder is not found or has no unit.
                int? inheritedUaId = destHierarchy?.UnidadAdministrativaId;

                // Create new document
                using (pelbenexEntities db = new pelbenexEntities())
                {
                    // Filename holds only the GUID, so code reading this row appends .pdf as
                    // above. UserFilename keeps the name the user typed.
                    Documents newDoc = new Documents
                    {
                        HierarchyId = destinationHierarchyId,
                        Filename = newDocFilename, // GUID, NO extension
                        UserFilename = newFilename,
                        CreatedBy = UserId,
                        Created = DateTime.Now,
                        LastUpdatedBy = UserId,
                        LastUpdated = DateTime.Now,
                        OCRText = ocrBuilder.Length > 0 ? ocrBuilder.ToString() : null,
                        IsPrivate = false,
                        UnidadAdministrativaId = inheritedUaId
                    };
                    db.Documents.Add(newDoc);
                    // SaveChanges assigns newDoc.Id, which the log entry needs.
                    db.SaveChanges();

                    // Log
                    LogBL.AddLog("UNIR DOCUMENTOS", UserId, newDoc.Id,
                        "Merged " + sourceDocs.Count + " docs (IDs: " + string.Join(",", DocumentIds) + ") into " + newFilename);
                }

                // Delete originals if checked (only those whose file went into the merged PDF)
                if (deleteOriginals)
                {
                    // Only documents whose file went into the merged PDF are deleted. This runs
                    // after the new document is saved, so if deletion fails the merged copy
                    // remains and the catch reports the error.
                    DeleteOriginalDocuments(sourceDocs.Where(d => sourceFiles.Any(sf => sf.DocId == d.Id)).ToList(), sourceFiles, basePath, userFilesBase);
                }

                lblStatus.Text = "&#10003; PDF creado exitosamente: " + newFilename;
                lblStatus.CssClass = "status-label status-success";
                // Disabling the button stops a second merge from the same page.
                btnMerge.Enabled = false;

                // Close the modal after a brief delay to let user see the success message
                string closeScript = @"setTimeout(function(){ if(window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild(); }, 1500);";
                // The script closes the parent's modal after 1.5 seconds, and only if the parent
                // exposes PELBENEXModal.
                ScriptManager.RegisterStartupScript(this, GetType(), "closeDelay", closeScript, true);
            }
            catch (Exception ex)
            {
                // Work completed before the failure, such as the written file or the saved row, is
                // not undone.
                lblStatus.Text = "Error al unir PDFs: " + ex.Message;
                lblStatus.CssClass = "status-label status-error";
            }
        }

        private void DeleteOriginalDocuments(List<Documents> sourceDocs, List<SourceFileInfo> sourceFiles, string basePath, string userFilesBase)
        {
            // All removals share one context and are committed by the single SaveChanges after the
            // loop, so rows and links go together. The log calls run per document before that
            // commit.
            using (pelbenexEntities db = new pelbenexEntities())
            {
                foreach (var doc in sourceDocs)
                {
                    // Delete related records
                    var shared = db.SharedDocuments.Where(s => s.DocumentId == doc.Id).ToList();
                    // Sharing, list and tag links to the document are removed together with its
                    // row.
                    if (shared.Any()) db.SharedDocuments.RemoveRange(shared);

                    var lists = db.ListDocumentXREF.Where(x => x.DocumentId == doc.Id).ToList();
                    if (lists.Any()) db.ListDocumentXREF.RemoveRange(lists);

                    var tags = db.DocumentTagXREF.Where(x => x.DocumentId == doc.Id).ToList();
                    if (tags.Any()) db.DocumentTagXREF.RemoveRange(tags);

                    // Delete document row
                    var docToDelete = db.Documents.Find(doc.Id);
                    // Find returns null when the row no longer exists; in that case only the links
                    // and the log entry are handled.
                    if (docToDelete != null)
                        db.Documents.Remove(docToDelete);

                    // Log deletion
                    LogBL.AddLog("ELIMINAR DOCUMENTO (MERGE)", UserId, doc.Id,
                        "Deleted after merge. Filename: " + (doc.UserFilename ?? doc.Filename));
                }
                db.SaveChanges();
            }

            // Delete physical files
            foreach (var sf in sourceFiles)
            {
                // Files are deleted only after the database commit. Each failure is swallowed so
                // that one file that cannot be deleted does not stop the rest.
                try
                {
                    if (File.Exists(sf.FilePath))
                        File.Delete(sf.FilePath);
                }
                catch
                {
                    // Best effort - don't fail if file can't be deleted
                }
            }
        }

        /// <summary>
        /// Lets the folder items be sorted by full path before binding.
        /// </summary>
        private class FolderDropdownItem
        {
            public int Id { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Pairs a document with its resolved file path, so the deletion step can tell which
        /// documents were actually merged.
        /// </summary>
        private class SourceFileInfo
        {
            public int DocId { get; set; }
            public string FilePath { get; set; }
        }
    }
}
