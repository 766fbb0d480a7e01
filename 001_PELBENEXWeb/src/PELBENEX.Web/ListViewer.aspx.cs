/*
 * Shows the signed-in user's lists, each with its documents in a nested repeater. The user can
 * delete a list, remove a document from a list, or preview a document in an iframe. BindLists runs
 * on first load and after each change, and ItemDataBound then loads the documents per list row.
 * Each render therefore makes one document query per list. All handlers in a request share the
 * same ListBL instance.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class ListViewer : System.Web.UI.Page
    {
        private ListBL _listBL = new ListBL();

        public int UserId
        {
            get
            {
                if (Session["UserId"] == null)
                {
                    // Response.Redirect(string) ends the response, so the return value only
                    // satisfies the compiler.
                    Response.Redirect("Login.aspx");
                    return 0;
                }
                return (int)Session["UserId"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                BindLists();
            }
        }

        private void BindLists()
        {
            var lists = _listBL.GetListsByUser(UserId);
            rptLists.DataSource = lists;
            rptLists.DataBind();
        }

        protected void rptLists_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows carry no DataItem, so only data rows are handled.
            if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item || e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)
            {
                PELBENEX.DA.Lists list = (PELBENEX.DA.Lists)e.Item.DataItem;
                Repeater rptDocs = (Repeater)e.Item.FindControl("rptDocuments");
                if (rptDocs != null)
                {
                    var documents = _listBL.GetDocumentsByListId(list.Id);
                    rptDocs.DataSource = documents;
                    rptDocs.DataBind();

                    // Show warning in delete confirmation if list has documents
                    LinkButton btnDeleteList = (LinkButton)e.Item.FindControl("btnDeleteList");
                    // Only non-empty lists get this count-based prompt.
                    if (btnDeleteList != null && documents.Count > 0)
                    {
                        // With 3 documents the prompt reads "Esta lista contiene 3 documento(s)…".
                        btnDeleteList.OnClientClick = "return confirm('Esta lista contiene " + documents.Count + " documento(s). ¿Está seguro que desea eliminarla?');";
                    }
                }
            }
        }

        protected void rptLists_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "DeleteList")
            {
                int listId = int.Parse(e.CommandArgument.ToString());
                // The user id goes along with the list id to the delete.
                _listBL.DeleteList(listId, UserId);
                BindLists();
            }
        }

        protected void rptDocuments_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // One parsed argument serves both commands, so it must be numeric for either.
            int id = int.Parse(e.CommandArgument.ToString());

            if (e.CommandName == "PreviewDocument")
            {
                // Previewing does not rebind the lists.
                UpdatePreviewPane(id);
            }
            else if (e.CommandName == "RemoveDocument")
            {
                _listBL.RemoveDocumentFromListById(id);
                BindLists();
            }
        }

        private void UpdatePreviewPane(int documentId)
        {
            previewPane.Visible = true;
            // The iframe loads the preview page for this id.
            previewFrame.Src = string.Format("Preview.aspx?id={0}", documentId);

            // Fetch document metadata and display UserFilename
            PELBENEX.BL.DocumentBL documentBL = new PELBENEX.BL.DocumentBL();
            PELBENEX.DA.Documents doc = documentBL.GetDocumentById(documentId);
            // When no document is found, the label keeps its previous text.
            if (doc != null)
            {
                // Falls back to the id padded to eight digits, e.g. 42 becomes "00000042".
                string displayName = !string.IsNullOrWhiteSpace(doc.UserFilename) ? doc.UserFilename : doc.Id.ToString("D8");
                // Encoded because the Label renders its Text as raw HTML.
                lblPreviewDocName.Text = System.Web.HttpUtility.HtmlEncode(displayName);
            }
        }
    }
}
