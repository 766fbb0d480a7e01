/*
 * Renames a folder (a hierarchy entry) from a dialog page. HierarchyId comes from the query string
 * and the user id from session, and a zero for either disables saving. The first load shows the
 * current name. Saving sends the trimmed name and the user id to HierarchyBL.RenameHierarchy, then
 * registers a script that closes the parent modal. Errors are shown in IndianRed.
 */
using System;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class RenameFolderWindow : System.Web.UI.Page
    {
        private int HierarchyId
        {
            get
            {
                // A missing or non-numeric HierarchyId becomes 0, the value Page_Load rejects.
                if (!int.TryParse(Request.QueryString["HierarchyId"], out int id))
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
            if (HierarchyId == 0 || UserId == 0)
            {
                btnSave.Enabled = false;
                lblStatus.Text = "Error: No se pudo cargar la información de la carpeta.";
                return;
            }

            // The name is loaded only on the first request so that a postback keeps the edited
            // text.
            if (!IsPostBack)
            {
                HierarchyBL bl = new HierarchyBL();
                var hierarchy = bl.GetHierarchyById(HierarchyId);
                if (hierarchy != null)
                {
                    txtFolderName.Text = hierarchy.Name;
                }
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                string newName = txtFolderName.Text.Trim();
                if (string.IsNullOrWhiteSpace(newName))
                {
                    lblStatus.Text = "El nombre no puede estar vacío.";
                    // The red colour marks the message as an error. The success path sets no text
                    // and relies on the close script instead.
                    lblStatus.ForeColor = System.Drawing.Color.IndianRed;
                    return;
                }

                HierarchyBL bl = new HierarchyBL();
                bl.RenameHierarchy(HierarchyId, newName, UserId);

                // Both checks guard against the page being loaded outside a parent that defines
                // PELBENEXModal.
                string script = "if(window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild();";
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "close", script, true);
            }
            catch (System.Exception ex)
            {
                // The exception message is shown as-is, in the same error colour as the validation
                // message.
                lblStatus.Text = "Error al guardar: " + ex.Message;
                lblStatus.ForeColor = System.Drawing.Color.IndianRed;
            }
        }
    }
}
