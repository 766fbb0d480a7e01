/*
 * Shows the documents of a shared folder to the user it was shared with. The ID query value is the
 * share link, resolved to a share record. The session user must be that share's recipient before
 * the folder name, the sharer's name and the folder's documents are shown. A log entry follows.
 * Every failure goes through ShowError, which ends the response with a 403 page.
 */
using PELBENEX.BL;
using PELBENEX.DA;
using System;
using System.Linq;
using System.Web.UI;

namespace PELBENEX.Web
{
    public class SharedHierarchyViewer : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.WebControls.Label lblFolderName;
        protected System.Web.UI.WebControls.Label lblSharedBy;
        protected System.Web.UI.WebControls.Repeater rptDocuments;
        protected System.Web.UI.WebControls.Panel pnlEmpty;

        protected void Page_Load(object sender, EventArgs e)
        {
            string linkId = Request.QueryString["ID"];
            // Checked before any lookup, so an absent or empty ID never reaches the database.
            if (string.IsNullOrEmpty(linkId))
            {
                ShowError("Enlace inválido.");
                return;
            }

            var shareBL = new ShareBL();
            var share = shareBL.GetSharedHierarchyByLink(linkId);

            // The link is resolved before login is checked, so an unknown link gets an error page
            // rather than a redirect.
            if (share == null)
            {
                ShowError("Carpeta no encontrada o enlace expirado.");
                return;
            }

            if (Session["UserId"] == null)
            {
                // ReturnUrl carries path and query, so the user can come back to the same share
                // link after signing in.
                Response.Redirect("Login.aspx?ReturnUrl=" + Server.UrlEncode(Request.Url.PathAndQuery));
                return;
            }
            int currentUserId = (int)Session["UserId"];

            // Only the share's recipient may view. Even the user who made the share gets the error
            // here.
            if (share.UserId != currentUserId)
            {
                ShowError("No tiene permiso para ver esta carpeta.");
                return;
            }

            lblFolderName.Text = System.Web.HttpUtility.HtmlEncode(share.Hierarchies.Name);
            lblSharedBy.Text = share.Users1.FullName;

            LoadDocuments(share.HierarchyId);

            LogBL.AddLog("VER CARPETA COMPARTIDA", currentUserId, share.HierarchyId, "Folder: " + share.Hierarchies.Name);
        }

        private void LoadDocuments(int hierarchyId)
        {
            using (var context = new pelbenexEntities())
            {
                // Lists only documents directly in this folder, and ToList runs the query while
                // the context is still open.
                var docs = context.Documents.Where(d => d.HierarchyId == hierarchyId).ToList();
                // PreviewLink is the share link followed by the document id; for link value L and
                // document 42 it is L + "&DocId=42".
                var viewModel = docs.Select(d => new {
                    DocumentId = d.Id.ToString("D8"),
                    Title = d.UserFilename,
                    Created = d.Created,
                    PreviewLink = Request.QueryString["ID"] + "&DocId=" + d.Id.ToString()
                }).ToList();

                rptDocuments.DataSource = viewModel;
                rptDocuments.DataBind();

                // The empty-folder panel is shown only when no documents matched.
                if (docs.Count == 0)
                    pnlEmpty.Visible = true;
            }
        }

        private void ShowError(string message)
        {
            Response.Clear();
            // Every error, including invalid or unknown links, is reported with status 403.
            Response.StatusCode = 403;
            Response.Write("<html><body><h1>Error</h1><p>" + message + "</p></body></html>");
            Response.End();
        }
    }
}
