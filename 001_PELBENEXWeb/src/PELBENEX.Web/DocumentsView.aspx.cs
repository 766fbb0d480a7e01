/*
 * An ASP.NET Web Forms page for browsing folders (hierarchies) grouped by administrative unit,
 * listing a folder's subfolders and documents, previewing documents and deleting items the current
 * user created. PopulateTreeView builds the left-hand tree and places each top-level folder under
 * the unit of the user who created it. Selecting a tree node or a row command calls LoadUAContents
 * or LoadFolderContents, which fill the right-hand repeater. The current folder and unit ids live
 * in ViewState, so they survive postbacks. The document id list that preview Prev/Next walks
 * through lives in Session and is rewritten by each LoadFolderContents call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public class DocumentsView : System.Web.UI.Page
    {
        protected TextBox txtSearch;
        protected Button btnSearch;
        protected TreeView tvHierarchies;
        protected LinkButton btnGoBack;
        protected Label lblCurrentPath;
        protected Repeater rptHeaderTags;
        protected LinkButton btnAddFile;
        protected Repeater rptContents;
        protected HtmlGenericControl empty_folder_message;
        protected Label lblEmptyFolder;
        protected HtmlGenericControl previewPane;
        protected LinkButton btnPrev;
        protected LinkButton btnNext;
        protected HiddenField hfCurrentPreviewId;
        protected HtmlIframe previewFrame;

        /// <summary>
        /// Reads the logged-in user's id from Session; when it is missing the page redirects to
        /// Login.aspx. Response.Redirect(string) ends the response, so the return 0 is normally not
        /// reached.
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

        /// <summary>
        /// Zero means no folder is selected; LoadFolderContents(0) shows that state as an empty
        /// pane with the "Seleccione una carpeta" prompt.
        /// </summary>
        public int CurrentHierarchyId
        {
            get { return (ViewState["CurrentHierarchyId"] == null) ? 0 : (int)ViewState["CurrentHierarchyId"]; }
            set { ViewState["CurrentHierarchyId"] = value; }
        }

        /// <summary>
        /// Zero means no unit; when set, it prefixes the folder path and is the target when going
        /// back from a top-level folder.
        /// </summary>
        public int CurrentUAId
        {
            get { return (ViewState["CurrentUAId"] == null) ? 0 : (int)ViewState["CurrentUAId"]; }
            set { ViewState["CurrentUAId"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // These are the standard __EVENTTARGET and __EVENTARGUMENT form fields. Client script
            // can post back with target "RefreshContents" and argument "42" to reload folder 42
            // and rebuild the tree with the current search text; a non-numeric argument is
            // ignored.
            var requestEventTarget = Request[postEventSourceID];
            var requestEventArgument = Request[postEventArgumentID];
            
            if (requestEventTarget == "RefreshContents" && !string.IsNullOrEmpty(requestEventArgument))
            {
                int hId;
                if (int.TryParse(requestEventArgument, out hId))
                {
                    CurrentHierarchyId = hId;
                    LoadFolderContents(hId);
                    PopulateTreeView(txtSearch.Text.Trim());
                }
            }

            // Only the first request builds the unfiltered tree; on postbacks the tree is rebuilt
            // only by handlers that change it.
            if (!IsPostBack)
            {
                PopulateTreeView(string.Empty);
            }
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            PopulateTreeView(txtSearch.Text.Trim());
            LoadFolderContents(0);
        }

        protected void tvHierarchies_SelectedNodeChanged(object sender, EventArgs e)
        {
            if (tvHierarchies.SelectedNode == null) return;

            string val = tvHierarchies.SelectedNode.Value;
            // Node values come from PopulateTreeView: unit nodes hold "UA:<id>" and folder nodes
            // hold the plain folder id, so "UA:7" selects unit 7.
            if (val.StartsWith("UA:"))
            {
                int uaId = int.Parse(val.Substring(3));
                CurrentUAId = uaId;
                CurrentHierarchyId = 0;
                LoadUAContents(uaId);
            }
            else
            {
                CurrentHierarchyId = int.Parse(val);
                // Folder nodes sit below a unit node, so walking to the root finds the owning
                // unit; if the root is not a unit node, CurrentUAId keeps its previous value.
                var parent = tvHierarchies.SelectedNode;
                while (parent.Parent != null) parent = parent.Parent;
                if (parent.Value.StartsWith("UA:")) CurrentUAId = int.Parse(parent.Value.Substring(3));
                LoadFolderContents(CurrentHierarchyId);
            }
        }

        /// <summary>
        /// Moves up one level: to the parent folder if there is one, otherwise from a top-level
        /// folder to the unit listing, and does nothing when neither applies.
        /// </summary>
        protected void btnGoBack_Click(object sender, EventArgs e)
        {
            if (CurrentHierarchyId == 0) return;

            var hierarchyBL = new HierarchyBL();
            var currentFolder = hierarchyBL.GetHierarchyById(CurrentHierarchyId);
            if (currentFolder != null)
            {
                if (currentFolder.ParentId != null)
                {
                    CurrentHierarchyId = currentFolder.ParentId.Value;
                    LoadFolderContents(CurrentHierarchyId);
                    return;
                }
            }

            // Root folder, go back to UA view
            if (CurrentUAId > 0)
            {
                CurrentHierarchyId = 0;
                LoadUAContents(CurrentUAId);
                return;
            }
        }
        protected void rptContents_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            int id = 0;
            // Every command argument is expected to be a numeric id; a command with a non-numeric
            // argument is dropped.
            if (!int.TryParse(e.CommandArgument.ToString(), out id)) return;

            if (e.CommandName == "OpenFolder")
            {
                CurrentHierarchyId = id;
                LoadFolderContents(id);
            }
            else if (e.CommandName == "PreviewDocument")
            {
                UpdatePreviewPane(id);
            }
            else if (e.CommandName == "DownloadDocument")
            {
                Response.Redirect("Download.aspx?id=" + id);
            }
            else if (e.CommandName == "DeleteDocument")
            {
                var bl = new DocumentBL();
                var doc = bl.GetDocumentById(id);
                // Ensure only creator can delete.
                if (doc != null && doc.CreatedBy == UserId)
                {
                    bl.DeleteDocument(id, UserId);
                    
                    // Refresh current folder
                    if (CurrentHierarchyId > 0)
                    {
                        LoadFolderContents(CurrentHierarchyId);
                    }
                }
            }
            else if (e.CommandName == "DeleteFolder")
            {
                var hBL = new HierarchyBL();
                var folder = hBL.GetHierarchyById(id);
                
                // The parent id is read before the delete so navigation can still use it once the
                // record is gone.
                if (folder != null && folder.CreatedBy == UserId)
                {
                    int? parentId = folder.ParentId;
                    
                    // Delete the folder with its subfolders and documents
                    hBL.DeleteHierarchy(id, UserId);
                    
                    // Refresh tree view
                    PopulateTreeView(txtSearch.Text.Trim());
                    
                    // Navigate to parent or UA level
                    if (parentId.HasValue)
                    {
                        CurrentHierarchyId = parentId.Value;
                        LoadFolderContents(parentId.Value);
                    }
                    else if (CurrentUAId > 0)
                    {
                        CurrentHierarchyId = 0;
                        LoadUAContents(CurrentUAId);
                    }
                    else
                    {
                        // Fallback
                        LoadFolderContents(0);
                    }
                }
            }
        }

        /// <summary>
        /// Steps back through the document ids saved by the last LoadFolderContents call, in that
        /// list's order. For example, with ids [5, 9, 12] and 9 previewed, Prev shows 5.
        /// </summary>
        protected void btnPrev_Click(object sender, EventArgs e)
        {
            var ids = Session["FolderDocumentIds"] as List<int>;
            int currentId;
            if (ids != null && int.TryParse(hfCurrentPreviewId.Value, out currentId))
            {
                int idx = ids.IndexOf(currentId);
                if (idx > 0) UpdatePreviewPane(ids[idx - 1]);
            }
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            var ids = Session["FolderDocumentIds"] as List<int>;
            int currentId;
            if (ids != null && int.TryParse(hfCurrentPreviewId.Value, out currentId))
            {
                int idx = ids.IndexOf(currentId);
                // IndexOf returns -1 when the previewed id is not in the saved list (for example
                // after opening another folder), and then nothing moves.
                if (idx > -1 && idx < ids.Count - 1) UpdatePreviewPane(ids[idx + 1]);
            }
        }

        /// <summary>
        /// Shows the document in the preview iframe and stores its id in the hidden field, so
        /// Prev/Next can find the position on the next postback. The first item hides Prev, the
        /// last hides Next, and an id absent from the list hides both.
        /// </summary>
        private void UpdatePreviewPane(int documentId)
        {
            previewPane.Visible = true;
            previewFrame.Src = "Preview.aspx?id=" + documentId;
            hfCurrentPreviewId.Value = documentId.ToString();

            var ids = Session["FolderDocumentIds"] as List<int>;
            if (ids != null)
            {
                int idx = ids.IndexOf(documentId);
                btnPrev.Visible = (idx > 0);
                btnNext.Visible = (idx > -1 && idx < ids.Count - 1);
            }
            else
            {
                btnPrev.Visible = false;
                btnNext.Visible = false;
            }
        }

        private void LoadFolderContents(int hierarchyId)
        {
            // Id 0 resets the pane to its "select a folder" state: an empty list with no back,
            // upload or preview controls.
            if (hierarchyId == 0)
            {
                rptContents.DataSource = new List<FolderContentItem>();
                rptContents.DataBind();
                lblCurrentPath.Text = "Seleccione una carpeta";
                btnGoBack.Visible = false;
                btnAddFile.Visible = false;
                empty_folder_message.Visible = false;
                previewPane.Visible = false;
                return;
            }

            var hBL = new HierarchyBL();
            var dBL = new DocumentBL();

            var folder = hBL.GetHierarchyById(hierarchyId);
            // An unknown folder id leaves the page exactly as it was.
            if (folder == null) return;

            // Show folder tags in header
            var tags = hBL.GetHierarchyTags(hierarchyId);
            rptHeaderTags.DataSource = tags.Select(t => t.Name).ToList();
            rptHeaderTags.DataBind();

            var subfolders = hBL.GetSubHierarchies(hierarchyId, UserId);
            var documents = dBL.GetDocumentsByHierarchyId(hierarchyId, UserId);

            var items = new List<FolderContentItem>();
            // Tags are fetched with one BL call per subfolder and per document, so the cost grows
            // with the number of items in the folder.
            foreach (var f in subfolders)
            {
                items.Add(new FolderContentItem
                {
                    Id = f.Id,
                    Name = f.Name,
                    ItemType = "Folder",
                    Icon = "fas fa-folder",
                    Created = f.Created.ToString("yyyy-MM-dd HH:mm"),
                    IsPrivate = false,
                    CreatedBy = f.CreatedBy,
                    Tags = hBL.GetHierarchyTags(f.Id).Select(t => t.Name).ToList()
                });
            }
            foreach (var d in documents)
            {
                items.Add(new FolderContentItem
                {
                    Id = d.Id,
                    Name = d.Id.ToString("D8"),
                    UserFilename = d.UserFilename,
                    ItemType = "Document",
                    Icon = "fas fa-file-alt",
                    Created = d.Created.ToString("yyyy-MM-dd HH:mm"),
                    IsPrivate = d.IsPrivate ?? false,
                    HierarchyId = d.HierarchyId.Value,
                    CreatedBy = d.CreatedBy,
                    Tags = dBL.GetDocumentTags(d.Id).Select(t => t.Name).ToList()
                });
            }

            // Save document IDs for navigation
            Session["FolderDocumentIds"] = documents.Select(d => d.Id).ToList();

            // Folders sort first (key 0) and documents second (key 1), each group ordered by Name.
            rptContents.DataSource = items.OrderBy(i => i.ItemType == "Folder" ? 0 : 1).ThenBy(i => i.Name).ToList();
            rptContents.DataBind();

            // The path is HTML-encoded before the unit prefix is added, and the separator is
            // written as the "&gt;" entity, because the Label renders Text as HTML.
            string path = HttpUtility.HtmlEncode(hBL.GetHierarchyPath(hierarchyId));
            if (CurrentUAId > 0)
            {
                var ua = UnidadAdministrativaBL.GetById(CurrentUAId);
                if (ua != null) path = ua.Siglas + " &gt; " + path;
            }
            lblCurrentPath.Text = path;
            // The back button is shown under the same conditions btnGoBack_Click can act on: a
            // parent folder exists or there is a unit to return to.
            btnGoBack.Visible = (folder.ParentId != null || CurrentUAId > 0);
            btnAddFile.Visible = true;
            // The upload button runs a client function with this folder's id; returning its result
            // lets the script cancel the postback.
            btnAddFile.OnClientClick = string.Format("return openUploadFileWindow({0});", hierarchyId);

            bool isEmpty = (items.Count == 0);
            rptContents.Visible = !isEmpty;
            empty_folder_message.Visible = isEmpty;
            
            previewPane.Visible = false; // Hide preview when browsing cajas
        }

        protected void rptContents_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows carry a FolderContentItem, so header, footer and separator rows are
            // skipped when binding each row's nested tag repeater.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var item = e.Item.DataItem as FolderContentItem;
                if (item != null)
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

        /// <summary>
        /// Lists a unit's top-level folders as boxes, hides the back and upload buttons, and clears
        /// the header tags. An unknown unit id leaves the page unchanged.
        /// </summary>
        private void LoadUAContents(int uaId)
        {
            var ua = UnidadAdministrativaBL.GetById(uaId);
            if (ua == null) return;

            var hierarchyBL = new HierarchyBL();
            var tops = hierarchyBL.GetTopLevelHierarchiesForUA(uaId);

            var items = tops.Select(h => new FolderContentItem
            {
                Id = h.Id,
                Name = h.Name,
                ItemType = "Folder",
                Icon = "fas fa-box",
                Created = h.Created.ToString("yyyy-MM-dd HH:mm"),
                IsPrivate = false,
                CreatedBy = h.CreatedBy,
                Tags = hierarchyBL.GetHierarchyTags(h.Id).Select(t => t.Name).ToList()
            }).OrderBy(i => i.Name).ToList();

            rptContents.DataSource = items;
            rptContents.DataBind();

            lblCurrentPath.Text = ua.Siglas + " - " + ua.NombreCorto;
            btnGoBack.Visible = false;
            btnAddFile.Visible = false;
            rptHeaderTags.DataSource = new List<string>();
            rptHeaderTags.DataBind();

            bool isEmpty = !items.Any();
            rptContents.Visible = !isEmpty;
            empty_folder_message.Visible = isEmpty;
            previewPane.Visible = false;
        }

        /// <summary>
        /// Rebuilds the tree: units in Posicion order, each holding the top-level folders created
        /// by its users, with nested folders added recursively. Users who have no unit are grouped
        /// under the unit whose Siglas is "ADM-SIS".
        /// </summary>
        private void PopulateTreeView(string searchTerm)
        {
            tvHierarchies.Nodes.Clear();
            var hBL = new HierarchyBL();
            var allHierarchies = hBL.GetAllHierarchies(UserId);
            var units = UnidadAdministrativaBL.GetVisibleUnidades(UserId);

            // Maps each folder creator to a unit id in one query. A creator missing from Users is
            // absent from the map, so that creator's folders fall under no unit node.
            var creatorIds = allHierarchies.Select(h => h.CreatedBy).Distinct().ToList();
            Dictionary<int, int?> userUnitMap;
            using(var ctx = new pelbenexEntities()) {
                userUnitMap = ctx.Users
                                 .Where(u => creatorIds.Contains(u.Id))
                                 .ToDictionary(u => u.Id, u => u.UnidadAdministrativaId);
            }

            var foldersToRender = allHierarchies;
            // A search keeps folders whose name contains the term, ignoring case, plus every
            // ancestor of each match so the match stays reachable from a top-level node. Example:
            // term "acta" matching "Actas" under "Archivo" keeps both.
            if (!string.IsNullOrEmpty(searchTerm))
            {
                var matchingFolders = new List<Hierarchies>();
                var addedIds = new HashSet<int>();

                foreach (var h in allHierarchies)
                {
                    if (h.Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (!addedIds.Contains(h.Id))
                        {
                            matchingFolders.Add(h);
                            addedIds.Add(h.Id);
                        }
                    }
                }

                var ancestors = new List<Hierarchies>();
                foreach (var match in matchingFolders.ToList())
                {
                    var current = match;
                    while (current.ParentId != null)
                    {
                        // Climbs the parent chain until reaching a root, or a parent that is not
                        // in the user's hierarchy list; ancestors already added are not added
                        // twice, but the climb continues past them.
                        current = allHierarchies.FirstOrDefault(h => h.Id == current.ParentId.Value);
                        if (current != null && !addedIds.Contains(current.Id))
                        {
                            ancestors.Add(current);
                            addedIds.Add(current.Id);
                        }
                        else if (current == null) break;
                    }
                }

                matchingFolders.AddRange(ancestors);
                foldersToRender = matchingFolders.Distinct().ToList();
            }

            int? admUnitId = units.FirstOrDefault(ua => ua.Siglas == "ADM-SIS")?.Id;

            foreach (var ua in units.OrderBy(u => u.Posicion))
            {
                var uaUserIds = new HashSet<int>(userUnitMap.Where(kvp => kvp.Value == ua.Id).Select(kvp => kvp.Key));
                
                if (admUnitId != null && ua.Id == admUnitId.Value)
                {
                    foreach (var kvp in userUnitMap.Where(kvp => kvp.Value == null))
                        uaUserIds.Add(kvp.Key);
                }

                var topLevel = foldersToRender.Where(h => h.ParentId == null && uaUserIds.Contains(h.CreatedBy))
                                              .OrderBy(h => h.Name).ToList();

                // During a search, a unit is kept if its Siglas, NombreCorto or Nombre contains
                // the term, or if any kept folder was created by its users, so a unit matched by
                // name can appear with no children. Without a search, units with no top-level
                // folders are skipped.
                bool isUaMatch = string.IsNullOrEmpty(searchTerm) || ua.Siglas.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 || 
                                 (ua.NombreCorto ?? "").IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 || 
                                 ua.Nombre.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
                bool uaHasMatchingCreator = foldersToRender.Any(h => uaUserIds.Contains(h.CreatedBy));

                if (!string.IsNullOrEmpty(searchTerm) && !uaHasMatchingCreator && !isUaMatch)
                    continue;

                if (string.IsNullOrEmpty(searchTerm) && !topLevel.Any())
                    continue;

                // The "UA:" prefix in the value lets tvHierarchies_SelectedNodeChanged tell unit
                // nodes from folder nodes. The text starts with an HTML entity that renders as an
                // icon, and folder names are HTML-encoded below.
                var uaNode = new TreeNode("&#127970; " + ua.Siglas, "UA:" + ua.Id.ToString());
                uaNode.SelectAction = TreeNodeSelectAction.SelectExpand; // Auto-expand both root UAs and folders
                tvHierarchies.Nodes.Add(uaNode);

                foreach (var tl in topLevel)
                {
                    var node = new TreeNode("&#128193; " + HttpUtility.HtmlEncode(tl.Name), tl.Id.ToString());
                    uaNode.ChildNodes.Add(node);
                    AddChildNodes(node, tl, foldersToRender, searchTerm);
                }
            }
        }

        /// <summary>
        /// Adds children recursively from the same filtered list, so a folder whose parent was
        /// filtered out never appears. The recursion depth equals the folder nesting depth.
        /// </summary>
        private void AddChildNodes(TreeNode parentNode, Hierarchies parentHierarchy, List<Hierarchies> foldersToRender, string searchTerm)
        {
            var children = foldersToRender.Where(h => h.ParentId == parentHierarchy.Id).OrderBy(h => h.Name).ToList();
            foreach (var child in children)
            {
                var node = new TreeNode("&#128193; " + HttpUtility.HtmlEncode(child.Name), child.Id.ToString());
                parentNode.ChildNodes.Add(node);
                AddChildNodes(node, child, foldersToRender, searchTerm);
            }
        }

        /// <summary>
        /// Row model for rptContents. Name drives the sort order, ItemType separates folders from
        /// documents, and Tags feeds each row's nested tag repeater.
        /// </summary>
        private class FolderContentItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string UserFilename { get; set; }
            public string ItemType { get; set; }
            public string Icon { get; set; }
            public string Created { get; set; }
            public bool IsPrivate { get; set; }
            public int HierarchyId { get; set; }
            public int CreatedBy { get; set; }
            public List<string> Tags { get; set; }
        }
    }
}
