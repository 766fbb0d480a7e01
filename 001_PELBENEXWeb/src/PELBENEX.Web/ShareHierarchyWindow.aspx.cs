/*
 * Lets the signed-in user share one folder (hierarchy), given by the HierarchyId query value, with
 * other active users and remove those shares. BindData fills the drop-down with active users not
 * yet sharing the folder and the repeater with the current shares. It runs on the first load and
 * again after each share or removal. A new share produces a link to the shared-folder viewer,
 * which checks the recipient before showing the folder.
 */
using PELBENEX.BL;
using PELBENEX.DA;
using System;
using System.Linq;
using System.Web.UI.WebControls;

namespace PELBENEX.Web
{
    public class ShareHierarchyWindow : System.Web.UI.Page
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
        /// Missing or non-numeric query values and an empty session both yield 0. Page_Load uses 0
        /// to disable sharing.
        /// </summary>
        private int HierarchyId => int.TryParse(Request.QueryString["HierarchyId"], out var id) ? id : 0;
        private int UserId => Session["UserId"] == null ? 0 : (int)Session["UserId"];

        protected void Page_Load(object sender, EventArgs e)
        {
            // The early return skips binding, so an invalid page shows empty lists and a disabled
            // button.
            if (HierarchyId == 0 || UserId == 0)
            {
                this.btnShare.Enabled = false;
                return;
            }

            // On postbacks the bound controls keep their view state, which btnShare_Click and the
            // repeater commands rely on.
            if (!IsPostBack)
            {
                BindData();
            }
        }

        private void BindData()
        {
            var activeUsers = _shareBL.GetActiveUsers(UserId);
            // Current recipients are excluded from the drop-down, so each user is offered only
            // until shared with.
            var alreadySharedUserIds = _shareBL.GetSharesForHierarchy(HierarchyId).Select(s => s.UserId);

            this.ddlUsers.DataSource = activeUsers.Where(u => !alreadySharedUserIds.Contains(u.Id));
            this.ddlUsers.DataTextField = "FullName";
            this.ddlUsers.DataValueField = "Id";
            this.ddlUsers.DataBind();

            this.rptSharedWith.DataSource = _shareBL.GetSharesForHierarchy(HierarchyId);
            this.rptSharedWith.DataBind();

            // The link panel is reset on every bind, and only a successful share in btnShare_Click
            // shows it again.
            pnlShareResult.Visible = false;
        }

        protected void btnShare_Click(object sender, EventArgs e)
        {
            if (int.TryParse(ddlUsers.SelectedValue, out int selectedUserId))
            {
                var newShare = _shareBL.ShareHierarchy(HierarchyId, UserId, selectedUserId);
                // BindData must run first: it hides the panel, and the branch below then reveals
                // the new link.
                BindData();

                if (newShare != null)
                {
                    // Scheme, host and application path come from the current request, so the link
                    // follows however the site was reached.
                    string baseUrl = Request.Url.GetLeftPart(UriPartial.Authority);
                    string appPath = Request.ApplicationPath.TrimEnd('/');
                    txtShareLink.Text = $"{baseUrl}{appPath}/SharedHierarchyViewer.aspx?ID={newShare.ShareLink}";
                    pnlShareResult.Visible = true;
                }
            }
        }

        protected void rptSharedWith_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // Only the owner, or the user who made the share, removes it
            if (e.CommandName == "Remove" && int.TryParse(e.CommandArgument.ToString(), out int userIdToRemove)
                && (new HierarchyBL().GetHierarchyById(HierarchyId)?.CreatedBy == UserId || _shareBL.GetSharesForHierarchy(HierarchyId).Any(s => s.UserId == userIdToRemove && s.CreatedBy == UserId)))
            {
                // Removal uses the hierarchy-specific call, and the rebind puts the user back into
                // the drop-down.
                _shareBL.RemoveHierarchyShare(HierarchyId, userIdToRemove);
                BindData();
            }
        }
    }
}
