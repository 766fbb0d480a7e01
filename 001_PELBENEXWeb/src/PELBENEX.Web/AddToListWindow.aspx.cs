/*
 * Lets the signed-in user add one document, or every document in a folder, to one of their lists
 * or to a new list. For a single document it also shows the lists that already hold it and lets
 * the user remove it from them. The target comes from the DocumentId or HierarchyId query
 * parameter, and the user comes from the session. Page_Load hides the whole panel when either is
 * missing. BindData fills the controls on first load, and each handler calls it again after
 * changing data so the page shows the new state.
 */
using System;
using System.Linq;
using System.Web.UI;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class AddToListWindow : System.Web.UI.Page
    {
        private int DocumentId
        {
            get
            {
                // A missing or non-numeric parameter yields 0, which the page treats as "no
                // document".
                if (!int.TryParse(Request.QueryString["DocumentId"], out int id))
                    return 0;
                return id;
            }
        }

        private int HierarchyId
        {
            get
            {
                if (!int.TryParse(Request.QueryString["HierarchyId"], out int id))
                    return 0;
                return id;
            }
        }

        private bool IsFolder
        {
            // A request with both ids set, e.g. DocumentId=5&HierarchyId=3, runs in
            // single-document mode for document 5.
            get { return HierarchyId > 0 && DocumentId == 0; }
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
            // Without a user or any target there is nothing to bind, so no control is filled.
            if (UserId == 0 || (DocumentId == 0 && HierarchyId == 0))
            {
                pnlMain.Visible = false;
                return;
            }

            // Postbacks rely on view state; each handler rebinds after its own change.
            if (!IsPostBack)
            {
                BindData();
            }
        }

        private void BindData()
        {
            ListBL bl = new ListBL();

            var lists = bl.GetListsByUser(UserId);
            ddlUserLists.DataSource = lists;
            ddlUserLists.DataTextField = "Name";
            ddlUserLists.DataValueField = "Id";
            ddlUserLists.DataBind();

            // Folder mode has no single document whose memberships could be listed.
            if (IsFolder)
            {
                sectionCurrentLists.Visible = false;
            }
            else
            {
                sectionCurrentLists.Visible = true;
                var currentLists = bl.GetListsForDocument(DocumentId);
                rptCurrentLists.DataSource = currentLists;
                rptCurrentLists.DataBind();
                // The "no lists" note shows only when the document belongs to no list.
                pNoLists.Visible = !currentLists.Any();
            }
        }

        protected void btnAddToList_Click(object sender, EventArgs e)
        {
            // An empty dropdown gives a value that fails TryParse, so nothing is added.
            if (ddlUserLists.SelectedValue != null && int.TryParse(ddlUserLists.SelectedValue, out int listId))
            {
                ListBL bl = new ListBL();
                if (IsFolder)
                {
                    // The count returned by the folder add is reported to the user.
                    int count = bl.AddFolderDocumentsToList(HierarchyId, listId, UserId);
                    lblMessage.Text = "<div style='color:#27ae60; font-size:0.85rem; margin-bottom:8px;'>" + count + " documento(s) agregado(s) a la lista.</div>";
                }
                else
                {
                    bl.AddDocumentToList(DocumentId, listId, UserId);
                }
                // Rebinding refreshes the current-lists repeater to include the new list.
                BindData();
            }
        }

        protected void btnCreateAndAdd_Click(object sender, EventArgs e)
        {
            string name = txtNewListName.Text.Trim();
            // A blank or whitespace-only name creates nothing.
            if (!string.IsNullOrEmpty(name))
            {
                ListBL bl = new ListBL();
                string description = txtNewListDescription.Text.Trim();
                if (IsFolder)
                {
                    Lists newList = bl.CreateListAndAddFolder(name, description, HierarchyId, UserId);
                    // The count is read back from the new list rather than from the create call.
                    int count = bl.GetDocumentCountByListId(newList.Id);
                    lblMessage.Text = "<div style='color:#27ae60; font-size:0.85rem; margin-bottom:8px;'>Lista creada con " + count + " documento(s).</div>";
                }
                else
                {
                    bl.CreateListAndAddDocument(name, description, DocumentId, UserId);
                }
                txtNewListName.Text = "";
                txtNewListDescription.Text = "";
                BindData();
            }
        }

        protected void rptCurrentLists_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Remove")
            {
                // CommandArgument must be a numeric list id, or int.Parse throws.
                int listId = int.Parse(e.CommandArgument.ToString());
                ListBL bl = new ListBL();
                // The removal runs only when the posted list id is one of this user's lists;
                // otherwise the page just rebinds.
                if (bl.GetListsByUser(UserId).Any(l => l.Id == listId))
                    bl.RemoveDocumentFromList(DocumentId, listId);
                BindData();
            }
        }

        private void CloseWindow()
        {
            // The script does nothing unless the page sits inside a parent window that exposes
            // PELBENEXModal.
            string script = "if(window.parent && window.parent.PELBENEXModal) window.parent.PELBENEXModal.closeFromChild();";
            ScriptManager.RegisterStartupScript(this, GetType(), "close", script, true);
        }
    }
}
