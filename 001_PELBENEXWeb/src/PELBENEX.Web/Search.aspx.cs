/*
 * Search page where a signed-in user with the admin or read role runs a query, sees the matching
 * items with their tags, and previews documents in an embedded frame. Each search stores the ids
 * of its document results in session, in result order. The preview pane's previous and next
 * buttons walk that list, and a hidden field remembers which document is shown across postbacks.
 * Previews and downloads go to other pages, with the document id in the query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public partial class Search : System.Web.UI.Page
    {
        /// <summary>
        /// Reads the signed-in user's id from session. With no id in session it redirects to the
        /// login page before returning 0.
        /// </summary>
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
            var roles = Session["Roles"] as List<string>;
            // Access needs a roles list in session that holds the admin or read role; a missing
            // list counts as having no role.
            if (roles == null || (!roles.Contains(Constants.RoleADMIN) && !roles.Contains(Constants.RoleREAD)))
            {
                Response.Redirect("Logout.aspx");
                return;
            }
        }

        protected void chkFilterByTag_CheckedChanged(object sender, EventArgs e)
        {
            // The tag search options are shown only while tag filtering is checked.
            rblTagSearchOptions.Visible = chkFilterByTag.Checked;
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            var searchBL = new SearchBL();
            var query = txtSearchQuery.Text.Trim();
            var filterByTag = chkFilterByTag.Checked;
            var searchType = rblTagSearchOptions.SelectedValue;

            // A blank or whitespace-only query binds an empty list and stops here, leaving the
            // stored document ids and the preview pane as they were.
            if (string.IsNullOrEmpty(query))
            {
                rptSearchResults.DataSource = new List<SearchResultItem>();
                rptSearchResults.DataBind();
                return;
            }

            var results = searchBL.Search(query, filterByTag, searchType, UserId);
            rptSearchResults.DataSource = results;
            rptSearchResults.DataBind();

            // A new search hides any open preview. Only results whose type is Document have their
            // ids stored, in result order, for the previous and next buttons.
            previewPane.Visible = false;

            // Store document IDs for navigation
            Session["SearchDocumentIds"] = results.Where(r => r.ItemType == "Document").Select(r => r.Id).ToList();
        }

        protected void rptSearchResults_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows carry a result item, so header, footer and separator rows are
            // skipped. Results with no tags leave the nested tag repeater unbound.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var item = e.Item.DataItem as SearchResultItem;
                if (item != null && item.Tags != null && item.Tags.Any())
                {
                    var rptTags = e.Item.FindControl("rptTags") as Repeater;
                    if (rptTags != null)
                    {
                        rptTags.DataSource = item.Tags;
                        rptTags.DataBind();
                    }
                }
            }
        }

        protected void rptSearchResults_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "PreviewDocument")
            {
                // The command argument must hold a numeric document id, because int.Parse throws
                // otherwise.
                var documentId = int.Parse(e.CommandArgument.ToString());
                UpdatePreviewPane(documentId);
            }
            else if (e.CommandName == "DownloadDocument")
            {
                var documentId = int.Parse(e.CommandArgument.ToString());
                Response.Redirect(string.Format("Download.aspx?id={0}", documentId));
            }
        }

        protected void btnPrev_Click(object sender, EventArgs e)
        {
            var documentIds = Session["SearchDocumentIds"] as List<int>;
            int currentId;
            if (documentIds != null && int.TryParse(hfCurrentPreviewId.Value, out currentId))
            {
                // IndexOf returns -1 when the shown id is not in the stored list, and the check
                // below treats that like the first item, so nothing happens.
                var currentIndex = documentIds.IndexOf(currentId);
                if (currentIndex > 0)
                {
                    UpdatePreviewPane(documentIds[currentIndex - 1]);
                }
            }
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            var documentIds = Session["SearchDocumentIds"] as List<int>;
            int currentId;
            if (documentIds != null && int.TryParse(hfCurrentPreviewId.Value, out currentId))
            {
                // Moves only when the id is found and is not the last one.
                var currentIndex = documentIds.IndexOf(currentId);
                if (currentIndex > -1 && currentIndex < documentIds.Count - 1)
                {
                    UpdatePreviewPane(documentIds[currentIndex + 1]);
                }
            }
        }

        /// <summary>
        /// Shows the preview frame for one document and stores its id in the hidden field, then
        /// sets button visibility from the document's place in the stored list. For ids [4, 7, 9],
        /// document 7 is at index 1, so both buttons show; document 9 is at index 2, so Next is
        /// hidden.
        /// </summary>
        private void UpdatePreviewPane(int documentId)
        {
            previewPane.Visible = true;
            previewFrame.Src = string.Format("Preview.aspx?id={0}", documentId);
            hfCurrentPreviewId.Value = documentId.ToString();

            var documentIds = Session["SearchDocumentIds"] as List<int>;
            if (documentIds != null)
            {
                var currentIndex = documentIds.IndexOf(documentId);
                btnPrev.Visible = currentIndex > 0;
                btnNext.Visible = currentIndex > -1 && currentIndex < documentIds.Count - 1;
            }
            else
            {
                btnPrev.Visible = false;
                btnNext.Visible = false;
            }
        }
    }
}
