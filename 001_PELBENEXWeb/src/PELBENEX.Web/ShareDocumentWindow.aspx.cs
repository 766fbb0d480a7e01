/*
 * Lets the signed-in user share one document, given by the DocumentId query value, with other
 * active users and remove existing shares. The drop-down offers active users who do not yet hold a
 * share, and the repeater lists the current shares. BindData rebuilds both after every share or
 * removal, so a user moves between the two lists. Creating a share shows a link to the
 * shared-document viewer, built from the new share's link value.
 */
using PELBENEX.BL;
using PELBENEX.DA;
using System;
using System.Linq;
using System.Web.UI.WebControls;

namespace PELBENEX.Web
{
    public class ShareDocumentWindow : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected DropDownList ddlUsers;
        protected Button btnShare;
        protected Panel pnlShareResult;
        protected TextBox txtShareLink;
        protected Repeater rptSharedWith;

        private ShareBL _shareBL = new ShareBL();

        /// <summary>
        /// Both ids fall back to 0 when the query value or the session entry is missing, and
        /// Page_Load treats 0 as unable to share.
        /// </summary>
        private int DocumentId => int.TryParse(Request.QueryString["DocumentId"], out var id) ? id : 0;
        private int UserId => Session["UserId"] == null ? 0 : (int)Session["UserId"];

        protected void Page_Load(object sender, EventArgs e)
        {
            // BindData is skipped here, so no lookups run with an id of 0 and the page renders
            // with empty lists.
            if (DocumentId == 0 || UserId == 0)
            {
                this.btnShare.Enabled = false;
                return;
            }

            // Binding only on the first load lets postbacks keep the drop-down selection that
            // btnShare_Click reads.
            if (!IsPostBack)
            {
                BindData();
            }
        }

        private void BindData()
        {
            var activeUsers = _shareBL.GetActiveUsers(UserId);
            // Users who already hold a share are filtered out of the choices below, so the same
            // user cannot be picked twice from this list.
            var alreadySharedUserIds = _shareBL.GetSharesForDocument(DocumentId).Select(s => s.UserId);

            this.ddlUsers.DataSource = activeUsers.Where(u => !alreadySharedUserIds.Contains(u.Id));
            this.ddlUsers.DataTextField = "FullName";
            this.ddlUsers.DataValueField = "Id";
            this.ddlUsers.DataBind();

            this.rptSharedWith.DataSource = _shareBL.GetSharesForDocument(DocumentId);
            this.rptSharedWith.DataBind();

            // Hides any link left from an earlier share. btnShare_Click turns the panel back on
            // after rebinding when a share was created.
            pnlShareResult.Visible = false;
        }

        protected void btnShare_Click(object sender, EventArgs e)
        {
            if (int.TryParse(ddlUsers.SelectedValue, out int selectedUserId))
            {
                var newShare = _shareBL.ShareDocument(DocumentId, UserId, selectedUserId);
                // Rebinding comes before the null check because BindData hides the result panel,
                // and the code below must show it afterwards.
                BindData();

                if (newShare != null)
                {
                    // The link combines the request's scheme and host with the application path
                    // minus its trailing slash. An application at the site root ("/") therefore
                    // adds nothing between host and page.
                    string baseUrl = Request.Url.GetLeftPart(UriPartial.Authority);
                    string appPath = Request.ApplicationPath.TrimEnd('/');
                    txtShareLink.Text = $"{baseUrl}{appPath}/SharedDocumentViewer.aspx?ID={newShare.ShareLink}";
                    pnlShareResult.Visible = true;
                }
            }
        }

        protected void rptSharedWith_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // Only the owner, or the user who made the share, removes it
            if (e.CommandName == "Remove" && int.TryParse(e.CommandArgument.ToString(), out int userIdToRemove)
                && (new DocumentBL().GetDocumentById(DocumentId)?.CreatedBy == UserId || _shareBL.GetSharesForDocument(DocumentId).Any(s => s.UserId == userIdToRemove && s.CreatedBy == UserId)))
            {
                // After removal the lists are rebuilt, so the removed user appears in the
                // drop-down again.
                _shareBL.RemoveShare(DocumentId, userIdToRemove);
                BindData();
            }
        }
    }
}
