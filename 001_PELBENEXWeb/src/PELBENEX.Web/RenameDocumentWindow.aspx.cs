/*
 * Renames a document from a dialog page. The document id comes from the query string and the user
 * id from session, and if either is missing the save button is disabled. On first load the
 * document's current user filename is fetched and shown. On save, the trimmed name goes to
 * DocumentBL together with the user id, and a startup script asks the parent window's
 * PELBENEXModal to close.
 */
using System;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class RenameDocumentWindow : System.Web.UI.Page
    {
        private int DocumentId
        {
            get
            {
                // A missing or non-numeric DocumentId yields 0, which Page_Load treats as invalid.
                if (!int.TryParse(Request.QueryString["DocumentId"], out int id))
                    return 0;
                return id;
            }
        }

        private int UserId
        {
            get
            {
                if (Session["UserId"] == null)
                    return 0;
                return (int)Session["UserId"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // This guard runs on every request, postbacks included, so it also covers the request
            // that carries the click.
            if (DocumentId == 0 || UserId == 0)
            {
                btnSave.Enabled = false;
                lblStatus.Text = "Error: No se pudo cargar la información del documento.";
                return;
            }

            // Filling the box only on the first load keeps a postback from overwriting what the
            // user typed.
            if (!IsPostBack)
            {
                DocumentBL bl = new DocumentBL();
                var doc = bl.GetDocumentById(DocumentId);
                if (doc != null)
                {
                    txtUserFilename.Text = doc.UserFilename;
                }
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                string newFilename = txtUserFilename.Text.Trim();
                // A name made only of spaces trims to empty and is rejected here before any call
                // to DocumentBL.
                if (string.IsNullOrWhiteSpace(newFilename))
                {
                    lblStatus.Text = "El nombre del archivo no puede estar vacío.";
                    return;
                }

                DocumentBL bl = new DocumentBL();
                bl.UpdateUserFilename(DocumentId, newFilename, UserId);
                lblStatus.Text = "Nombre guardado exitosamente.";

                // The script first checks that a parent window and its PELBENEXModal exist, so it
                // does nothing when the page is opened on its own.
                string script = "if(window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild();";
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "close", script, true);
            }
            catch (System.Exception ex)
            {
                lblStatus.Text = "Error al guardar: " + ex.Message;
            }
        }
    }
}
