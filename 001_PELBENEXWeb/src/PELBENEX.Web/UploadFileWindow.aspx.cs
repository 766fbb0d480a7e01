/*
 * Saves an uploaded PDF into a hierarchy's folder on disk and records it as a document. The click
 * handler checks ids, folder access, file presence and the .pdf extension in that order. It stops
 * silently on the first two and with a status message on the others. The file is stored under
 * DocumentBasePath plus the hierarchy's relative path with a new GUID name. The record keeps that
 * GUID without extension together with the original name. On success a script asks the parent
 * window's modal to close.
 */
using System;
using System.IO;
using PELBENEX.BL;
using System.Configuration;

namespace PELBENEX.Web
{
    public class UploadFileWindow : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.WebControls.FileUpload fileUpload1;
        protected System.Web.UI.WebControls.Button btnUpload;
        protected System.Web.UI.WebControls.Label lblStatus;

        /// <summary>
        /// Both fall back to 0 when the query value or session entry is missing, and 0 stops the
        /// upload.
        /// </summary>
        private int HierarchyId => int.TryParse(Request.QueryString["HierarchyId"], out var id) ? id : 0;
        private int UserId => Session["UserId"] == null ? 0 : (int)Session["UserId"];

        protected void Page_Load(object sender, EventArgs e) { }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            // Returns without any status message, so the page shows no error text.
            if (HierarchyId == 0 || UserId == 0) return;

            // Only into a folder of the user's UA: made by its users, or assigned to a UA the user sees
            var folder = new HierarchyBL().GetHierarchyById(HierarchyId);
            // A folder without a UA is compared as UA 0. Such a folder passes only through the
            // created-by check unless 0 is among the visible UA ids.
            if (folder == null || (!UserBL.GetUserIdsInSameUA(UserId).Contains(folder.CreatedBy)
                && !UnidadAdministrativaBL.GetVisibleUAIds(UserId).Contains(folder.UnidadAdministrativaId ?? 0))) return;

            if (!fileUpload1.HasFile)
            {
                lblStatus.Text = "Seleccione el archivo a subir.";
                return;
            }

            string originalFileName = fileUpload1.FileName;
            // Only the name's extension is checked, case-insensitively, so "report.PDF" passes and
            // "report.pdf.txt" does not.
            if (!Path.GetExtension(originalFileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                lblStatus.Text = "Sólo se permiten archivos PDF.";
                return;
            }

            try
            {
                var hierarchyBL = new HierarchyBL();
                string relativePath = hierarchyBL.GetHierarchyFilePath(HierarchyId);
                string basePath = ConfigurationManager.AppSettings["DocumentBasePath"];
                string fullPath = Path.Combine(basePath, relativePath);
                // CreateDirectory also creates missing parent folders and does nothing when the
                // folder already exists.
                Directory.CreateDirectory(fullPath);

                // The GUID name keeps uploads with the same original name from overwriting each
                // other. Preview appends ".pdf" to this stored name when locating the file.
                string storageFileName = Guid.NewGuid().ToString();
                string dest = Path.Combine(fullPath, storageFileName + ".pdf");
                fileUpload1.SaveAs(dest);

                // The UA of the folder is copied onto the new document record; a null hierarchy
                // leaves it null.
                var hierarchy = hierarchyBL.GetHierarchyById(HierarchyId);
                int? idUnidadAdministrativa = hierarchy?.UnidadAdministrativaId;

                var docBL = new DocumentBL();
                // The record is written only after the file has been saved to disk.
                docBL.AddManualDocument(HierarchyId, storageFileName, UserId, originalFileName, idUnidadAdministrativa);

                lblStatus.Text = "Archivo subido exitosamente";
                // The check on window.parent lets the page load outside the modal without a script
                // error.
                string scriptBlock = "if(window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild();";
                System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "close", scriptBlock, true);
            }
            catch (Exception ex)
            {
                // Any failure in saving or recording is rethrown wrapped with the original as
                // inner exception, and no status text is set.
                throw new InvalidOperationException("File upload failed. See inner exception for details.", ex);
            }
        }
    }
}
