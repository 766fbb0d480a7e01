/*
 * Shows the folders and documents other users have shared with the signed-in user. A session user
 * id is required, and without it the UserId getter redirects to Login.aspx. Both repeaters are
 * bound only on the first load, each with a label that appears when its list is empty.
 */
using System;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class SharedDocumentsPage : System.Web.UI.Page
    {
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
            // A 0 arises only after the redirect is issued, so nothing is bound.
            if (UserId == 0) return;

            if (!IsPostBack)
            {
                // Bind shared folders
                var hierarchies = _shareBL.GetHierarchiesSharedWithUser(UserId);
                rptSharedHierarchies.DataSource = hierarchies;
                rptSharedHierarchies.DataBind();
                lblEmptyFolders.Visible = hierarchies.Count == 0;

                // Bind shared documents
                var docs = _shareBL.GetDocumentsSharedWithUser(UserId);
                rptSharedDocuments.DataSource = docs;
                rptSharedDocuments.DataBind();
                // This label covers the documents list, while lblEmptyFolders covers the folders
                // list.
                lblEmpty.Visible = docs.Count == 0;
            }
        }
    }
}
