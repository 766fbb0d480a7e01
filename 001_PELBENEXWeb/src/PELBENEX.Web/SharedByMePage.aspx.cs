/*
 * Lists the folders and documents the signed-in user has shared with others and lets the user
 * revoke each share. The user id comes from session, and if it is absent the UserId getter
 * redirects to Login.aspx. BindData fills both repeaters and shows an empty-state label for each
 * list with no rows. Each repeater's Unshare command parses an "itemId|recipientId" argument,
 * removes that one share through ShareBL, then rebinds so the removal shows at once.
 */
using System;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class SharedByMePage : System.Web.UI.Page
    {
        /// <summary>
        /// A single ShareBL instance serves both the binding and the two unshare handlers within a
        /// request.
        /// </summary>
        private ShareBL _shareBL = new ShareBL();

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
            // A 0 comes back only from the redirect branch, so the page skips binding.
            if (UserId == 0) return;

            if (!IsPostBack)
            {
                BindData();
            }
        }

        private void BindData()
        {
            // Carpetas compartidas
            var hierarchies = _shareBL.GetHierarchiesSharedByUser(UserId);
            rptSharedHierarchies.DataSource = hierarchies;
            rptSharedHierarchies.DataBind();
            lblEmptyFolders.Visible = hierarchies.Count == 0;

            // Documentos compartidos (archivos sueltos)
            var docs = _shareBL.GetDocumentsSharedByUser(UserId);
            rptSharedDocuments.DataSource = docs;
            rptSharedDocuments.DataBind();
            lblEmptyDocs.Visible = docs.Count == 0;
        }

        protected void rptSharedHierarchies_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Unshare")
            {
                // Example: "12|7" gives folder 12 and recipient 7. Any argument without exactly
                // two integer parts is ignored, with no message.
                string[] parts = e.CommandArgument.ToString().Split('|');
                if (parts.Length == 2 && int.TryParse(parts[0], out int hierarchyId) && int.TryParse(parts[1], out int toUserId))
                {
                    _shareBL.RemoveHierarchyShare(hierarchyId, toUserId);
                    // A rebind is needed here because BindData otherwise runs only on the first
                    // load.
                    BindData();
                }
            }
        }

        protected void rptSharedDocuments_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Unshare")
            {
                string[] parts = e.CommandArgument.ToString().Split('|');
                // This uses the same "documentId|toUserId" format and the same silent skip on bad
                // input as the folder handler.
                if (parts.Length == 2 && int.TryParse(parts[0], out int documentId) && int.TryParse(parts[1], out int toUserId))
                {
                    _shareBL.RemoveShare(documentId, toUserId);
                    BindData();
                }
            }
        }
    }
}
