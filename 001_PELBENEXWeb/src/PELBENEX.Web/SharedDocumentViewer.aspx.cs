/*
 * Serves a shared document inline to the logged-in user, given a share link in the query string
 * key "ID". It first looks for a direct document share belonging to the session user. If there is
 * none, it treats the link as a shared hierarchy and needs a "DocId" naming a document inside that
 * hierarchy. The file path is built from the hierarchy's relative folder under a base folder
 * chosen by whether the document is private. The file is then written to the response with a
 * content type from GetContentType, and the view is logged. Each failure goes through ShowError,
 * which answers with status 403.
 */
using System;
using System.IO;
using System.Linq;
using System.Configuration;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class SharedDocumentViewer : System.Web.UI.Page
    {
        /// <summary>
        /// Reads the user id from session. When it is absent, the user is redirected to the login
        /// page; this overload of Redirect ends the request, so the 0 return only satisfies the
        /// compiler.
        /// </summary>
        public int UserId
        {
            get
            {
                if (Session["UserId"] == null)
                {
                    Response.Redirect("Login.aspx");
                    return 0;
                }
                return (int)Session["UserId"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string linkId = Request.QueryString["ID"];
            if (string.IsNullOrEmpty(linkId))
            {
                ShowError("Enlace para compartir inválido.");
                return;
            }

            ShareBL shareBL = new ShareBL();
            SharedDocuments share = shareBL.GetSharedDocumentByLink(linkId);
            Documents doc = null;
            if (share != null)
            {
                // Only the user the share was made for may open it; reading UserId also sends
                // anonymous visitors to the login page.
                if (share.UserId != UserId)
                {
                    ShowError("No tiene permiso para ver este documento.");
                    return;
                }
                doc = share.Documents;
            }
            else
            {
                // Check Depto (Hierarchy) shared
                int docId;
                // Hierarchy shares need a numeric DocId; without one, doc stays null and the
                // generic permission error below is shown.
                if (!string.IsNullOrEmpty(Request.QueryString["DocId"]) && int.TryParse(Request.QueryString["DocId"], out docId))
                {
                    PELBENEX.DA.SharedHierarchies sharedHierarchy = shareBL.GetSharedHierarchyByLink(linkId);
                    if (sharedHierarchy != null && sharedHierarchy.UserId == UserId)
                    {
                        using (pelbenexEntities db = new pelbenexEntities())
                        {
                            // Filtering on HierarchyId keeps a hierarchy link from opening
                            // documents that belong to other hierarchies.
                            doc = db.Documents.FirstOrDefault(d => d.Id == docId && d.HierarchyId == sharedHierarchy.HierarchyId);
                        }
                    }
                }
            }

            if (doc == null)
            {
                ShowError("No tiene permiso para ver este documento o el enlace ha expirado.");
                return;
            }
 

            if (doc == null || !doc.HierarchyId.HasValue)
            {
                ShowError("Documento no encontrado o no asociado a una jerarquía.");
                return;
            }

            HierarchyBL hierarchyBL = new HierarchyBL();
            string relativePath = hierarchyBL.GetHierarchyFilePath(doc.HierarchyId.Value);

            // Private files sit under UserFilesBasePath plus the creator's id as a folder; for
            // example, creator 42 gives UserFilesBasePath, then "42", then the separator. Other
            // files sit under DocumentBasePath.
            string basePath = doc.IsPrivate.GetValueOrDefault() ? ConfigurationManager.AppSettings["UserFilesBasePath"] + doc.CreatedBy.ToString() + Path.DirectorySeparatorChar : ConfigurationManager.AppSettings["DocumentBasePath"];
            // Private files are stored under Filename as is, while system files have ".pdf"
            // appended to it.
            string filePath = Path.Combine(basePath, relativePath, doc.IsPrivate.GetValueOrDefault() ?  doc.Filename : doc.Filename + ".pdf");

            if (!File.Exists(filePath))
            {
                ShowError("El archivo no fue encontrado en el servidor.");
                return;
            }

            // Private documents keep the user's uploaded name; others get the id padded to eight
            // digits, so 123 becomes "00000123.pdf".
            string clientFilename = doc.IsPrivate.GetValueOrDefault() ? doc.UserFilename : doc.Id.ToString("D8") + ".pdf";

            // Stream the file
            Response.Clear();
            Response.ContentType = GetContentType(doc.IsPrivate.GetValueOrDefault(), doc.Filename);
            Response.AddHeader("Content-Disposition", $"inline; filename=\"{clientFilename}\"");

            try
            {
                // The log entry is written only after the file has been sent and flushed.
                Response.WriteFile(filePath);
                Response.Flush();

                // Logs
                LogBL.AddLog("VER DOCUMENTO COMPARTIDO", UserId, doc.Id, "Filename: " + clientFilename);
            }
            catch (Exception)
            {
                ShowError("Ocurrió un error al procesar el archivo.");
            }
            finally
            {
                // Ends the response on every path, so no page markup follows the file bytes.
                Response.End();
            }
        }

        /// <summary>
        /// Chooses the MIME type from the lower-cased extension; private files with unlisted
        /// extensions get a generic binary type.
        /// </summary>
        private string GetContentType(bool isPrivate, string filename)
        {
            if (isPrivate)
            {
                string ext = Path.GetExtension(filename).ToLower();
                switch (ext)
                {
                    case ".pdf": return "application/pdf";
                    case ".jpg":
                    case ".jpeg":
                        return "image/jpeg";
                    case ".png":
                        return "image/png";
                    case ".gif":
                        return "image/gif";
                    default: return "application/octet-stream";
                }
            }
            else
            {
                // System docs are always PDF
                return "application/pdf";
            }
        }

        /// <summary>
        /// Discards any buffered output, writes a small HTML page with status 403 and ends the
        /// response; this covers every error, including a missing file.
        /// </summary>
        private void ShowError(string message)
        {
            Response.Clear();
            Response.StatusCode = 403;
            Response.Write($"<html><body><h1>Error</h1><p>{message}</p></body></html>");
            Response.End();
        }
    }
}
