/*
 * Sends a stored document as a file download, chosen by the numeric id in the query string.
 * DocumentBL supplies the row, HierarchyBL its relative folder, and AppSettings a base path, which
 * for private documents is a per-user folder of the session user. Each failed check ends the
 * response with a plain-text 400, 404 or 500, and a sent file is logged through LogBL.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using PELBENEX.BL;

namespace PELBENEX.Web
{
    public class Download : System.Web.UI.Page
    {
        /// <summary>
        /// With no user in session this sends the browser to the login page; it is read only for
        /// private paths and for the log entry.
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
            if (!int.TryParse(Request.QueryString["id"], out int documentId))
            {
                Response.StatusCode = 400;
                Response.Write("Invalid document ID.");
                Response.End();
                return;
            }
            var documentBL = new DocumentBL();
            var document = documentBL.GetDocumentById(documentId);

            if (document == null || !document.HierarchyId.HasValue)
            {
                Response.StatusCode = 404;
                Response.Write("Document not found or not associated with a hierarchy.");
                Response.End();
                return;
            }
            var hierarchyBL = new HierarchyBL();
            string relativePath = hierarchyBL.GetHierarchyFilePath(document.HierarchyId.Value);

            // A null IsPrivate counts as public. For a private document and user 7 the base is
            // UserFilesBasePath, then 7, then a separator.
            string basePath = document.IsPrivate == true ?
                                ConfigurationManager.AppSettings["UserFilesBasePath"] + UserId.ToString() + Path.DirectorySeparatorChar :
                                ConfigurationManager.AppSettings["DocumentBasePath"];

            string storageFileName = document.IsPrivate == true ? document.Filename : document.Filename + ".pdf";
            string fullFilePath = Path.Combine(basePath, relativePath, storageFileName);
            if (!File.Exists(fullFilePath))
            {
                Response.StatusCode = 404;
                Response.Write("File not found on server.");
                Response.End();
                return;
            }

            // Public downloads take the id padded to eight digits, so 42 gives 00000042.pdf.
            string downloadFileName = document.IsPrivate == true ? document.UserFilename : document.Id.ToString("D8") + ".pdf";

            Response.Clear();
            Response.ContentType = "application/octet-stream";
            Response.AddHeader("Content-Disposition", $"attachment; filename=\"{downloadFileName}\"");

            try
            {
                Response.WriteFile(fullFilePath);
                Response.Flush();
                // The log entry is written only after the file has been written and flushed.
                LogBL.AddLog("DESCARGAR DOCUMENTO", UserId, documentId, "Filename: " + downloadFileName);
            }
            catch (Exception)
            {
                Response.StatusCode = 500;
                Response.Write("An error occurred while processing the file.");
            }
            finally
            {
                Response.End();
            }
        }
    }
}
