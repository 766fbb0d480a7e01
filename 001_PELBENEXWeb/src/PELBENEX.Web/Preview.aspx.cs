/*
 * Streams one stored document file inline to the browser for preview. The id query value selects a
 * document record, and the document's hierarchy supplies a relative folder. The private flag
 * chooses between a per-user base folder and the shared document folder. Each failed check writes
 * a status code and a message, then ends the response. On success the file is written and flushed,
 * and a log entry is recorded.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using PELBENEX.BL;

namespace PELBENEX.Web
{
    public class Preview : System.Web.UI.Page
    {
        /// <summary>
        /// Reading this when the session has no user redirects to the login page;
        /// Response.Redirect(string) ends the response, and the return 0 only satisfies the
        /// getter's return type.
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
            // A missing or non-numeric id fails TryParse and gets a 400 before any database
            // lookup.
            if (!int.TryParse(Request.QueryString["id"], out int documentId))
            {
                Response.StatusCode = 400;
                Response.Write("Invalid document ID.");
                Response.End();
                return;
            }

            var documentBL = new DocumentBL();
            var document = documentBL.GetDocumentById(documentId);

            // Without a hierarchy there is no folder to resolve, so such documents get the same
            // 404 as missing ones.
            if (document == null || !document.HierarchyId.HasValue)
            {
                Response.StatusCode = 404;
                Response.Write("Document not found or not associated with a hierarchy.");
                Response.End();
                return;
            }

            var hierarchyBL = new HierarchyBL();
            string relativePath = hierarchyBL.GetHierarchyFilePath(document.HierarchyId.Value);

            // IsPrivate is nullable and only true counts as private. Example: for a private
            // document and user 7 the base is UserFilesBasePath + "7" + separator, and public
            // documents use DocumentBasePath as is.
            string basePath = document.IsPrivate == true ?
                                ConfigurationManager.AppSettings["UserFilesBasePath"] + UserId.ToString() + Path.DirectorySeparatorChar:
                                ConfigurationManager.AppSettings["DocumentBasePath"];

            string fileName = document.Filename;

            // Uploads are saved on disk as the stored name plus ".pdf" while the record keeps the
            // bare name, so public files get the extension appended unless it is already there.
            if (document.IsPrivate != true && !fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".pdf";
            }

            string fullFilePath = Path.Combine(basePath, relativePath, fileName);

            if (!File.Exists(fullFilePath))
            {
                Response.StatusCode = 404;
                Response.Write("File not found on server.");
                Response.End();
                return;
            }

            // Private files show the user's own filename. Public ones show the document id padded
            // to eight digits, so id 42 becomes 00000042.pdf.
            string previewFileName = document.IsPrivate == true ? document.UserFilename : document.Id.ToString("D8") + ".pdf";

            Response.Clear();
            // Private files are served as PDF when the user filename ends in "pdf"
            // (case-sensitive), otherwise by a type looked up from the extension.
            Response.ContentType = document.IsPrivate == true ? document.UserFilename.EndsWith("pdf") ? "application/pdf" : MimeMapping.GetMimeMapping(document.UserFilename) : "application/pdf";
            Response.AddHeader("Content-Disposition", $"inline; filename=\"{previewFileName}\"");

            try
            {
                Response.WriteFile(fullFilePath);
                Response.Flush();
                // The log entry is written only after the file has been flushed. An exception from
                // writing or logging goes to the 500 branch.
                LogBL.AddLog("VISTA PREVIA DOCUMENTO", UserId, documentId,"Filename: "+ previewFileName);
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
