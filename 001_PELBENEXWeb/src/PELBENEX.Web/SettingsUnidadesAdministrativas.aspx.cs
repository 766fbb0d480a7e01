/*
 * Administration page for the tree of administrative units: it shows them as an indented HTML
 * table with expand toggles, and it adds, edits and deactivates units. Page_Load lets in only
 * users with the admin role whose own unit passes UnidadAdministrativaBL.IsAdminSistema, builds
 * the settings menu, and renders the tree on first load. A deactivation arrives as a postback
 * whose event target is the text "Deactivate" and whose argument is the unit id. Saving goes
 * through btnSave_Click, which uses the hidden edit id to choose between update and insert. Each
 * change is written to the log and followed by a fresh render of the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    /// <summary>
    /// Unidades Administrativas CRUD page with tree hierarchy view.
    /// </summary>
    public partial class SettingsUnidadesAdministrativas : System.Web.UI.Page
    {
        private int nUserId => (int)Session["UserId"];

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the admin role is accepted here; the read role that the search page allows is
            // logged out.
            if (Session["Roles"] == null || !(Session["Roles"] as List<string>).Contains(Constants.RoleADMIN))
            {
                Response.Redirect("Logout.aspx");
                return;
            }

            // Beyond the role, the user's own unit must be a system-admin unit. Otherwise the user
            // is sent back to the general settings page rather than logged out.
            var user = UserBL.GetUserById(nUserId);
            if (user == null || !UnidadAdministrativaBL.IsAdminSistema(user.UnidadAdministrativaId))
            {
                Response.Redirect("Settings.aspx");
                return;
            }

            litSettingsMenu.Text = SettingsMenuHelper.RenderMenu("ua", nUserId);

            // The tree is built only on first load. On postbacks the literal keeps its text
            // through view state unless a handler below renders it again.
            if (!IsPostBack)
            {
                RenderTree();
            }

            // Handle deactivation
            string eventTarget = Request[postEventSourceID];
            // postEventSourceID and postEventArgumentID are the page's names for the __EVENTTARGET
            // and __EVENTARGUMENT form fields, so these read the target and argument of a client
            // postback.
            string eventArg = Request[postEventArgumentID];

            // This check runs on every request, so a deactivation postback renders the tree again
            // after the change. A non-numeric argument is ignored.
            if (eventTarget == "Deactivate" && !string.IsNullOrEmpty(eventArg))
            {
                int uaId;
                if (int.TryParse(eventArg, out uaId))
                {
                    UnidadAdministrativaBL.DeactivateUnidad(uaId);
                    LogBL.AddLog("DESACTIVAR UNIDAD ADMINISTRATIVA", nUserId, uaId, "");
                    RenderTree();
                }
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Name and acronym are stored upper-cased, while the short name keeps its case.
            string nombre = txtNombre.Text.Trim().ToUpper();
            string nombreCorto = txtNombreCorto.Text.Trim();
            string siglas = txtSiglas.Text.Trim().ToUpper();
            int posicion;
            // An empty or non-numeric position becomes 0, because TryParse sets its out value to 0
            // when it fails.
            int.TryParse(txtPosicion.Text, out posicion);

            // Without a name or an acronym the save is dropped silently and the tree is not
            // rendered again.
            if (string.IsNullOrEmpty(nombre) || string.IsNullOrEmpty(siglas))
                return;

            string editId = hfEditId.Value;
            // A non-empty hidden edit id means an edit; an edit id that is not numeric does
            // nothing.
            if (!string.IsNullOrEmpty(editId))
            {
                // Update existing
                int uaId;
                if (int.TryParse(editId, out uaId))
                {
                    UnidadAdministrativaBL.UpdateUnidad(uaId, nombre, nombreCorto, siglas, posicion, true);
                    LogBL.AddLog("ACTUALIZAR UNIDAD ADMINISTRATIVA", nUserId, uaId, siglas);
                }
            }
            else
            {
                // Add new
                int? padreId = null;
                string parentStr = hfParentId.Value;
                int parentParsed;
                // The parent id stays null when the hidden parent field is empty or not a number.
                if (!string.IsNullOrEmpty(parentStr) && int.TryParse(parentStr, out parentParsed))
                {
                    padreId = parentParsed;
                }

                var newUA = UnidadAdministrativaBL.AddUnidad(nombre, nombreCorto, siglas, posicion, padreId);
                // The log entry takes the new unit's id from the object that AddUnidad returns.
                LogBL.AddLog("NUEVA UNIDAD ADMINISTRATIVA", nUserId, newUA.Id, siglas);
            }

            RenderTree();
        }

        /// <summary>
        /// Renders the hierarchical tree view of Unidades Administrativas.
        /// </summary>
        private void RenderTree()
        {
            // GetHierarchyTree receives the current user id, and rows are written in the order of
            // the nodes it returns.
            var tree = UnidadAdministrativaBL.GetHierarchyTree(nUserId);

            var sb = new StringBuilder();
            sb.Append("<table class='ua-tree-table'>");
            sb.Append("<thead><tr>");
            sb.Append("<th style='width:45%'>Unidad Administrativa</th>");
            sb.Append("<th style='width:15%'>Siglas</th>");
            sb.Append("<th style='width:10%'>Posici&oacute;n</th>");
            sb.Append("<th style='width:10%'>Estado</th>");
            sb.Append("<th style='width:20%'>Acciones</th>");
            sb.Append("</tr></thead>");
            sb.Append("<tbody>");

            // Build parent-path lookup for tree structure
            var pathMap = new Dictionary<int, string>();

            foreach (var node in tree)
            {
                // Build path
                string path;
                // The path map assumes each parent comes before its children in tree order. A node
                // with no parent, or whose parent has not been seen yet, starts a new path. For
                // root 1, child 5 and grandchild 9 the paths are ",1,", ",1,5," and ",1,5,9,".
                if (node.PadreId == null || !pathMap.ContainsKey(node.PadreId.Value))
                    path = "," + node.Id + ",";
                else
                    path = pathMap[node.PadreId.Value] + node.Id + ",";
                pathMap[node.Id] = path;

                // Check if has children
                bool hasChildren = false;
                // Scans the whole list for any node that names this one as its parent, so
                // rendering grows quadratically with the number of units.
                foreach (var child in tree)
                {
                    if (child.PadreId.HasValue && child.PadreId.Value == node.Id)
                    {
                        hasChildren = true;
                        break;
                    }
                }

                string rowClass = node.Activo ? "" : " inactive";
                // The row's data-parent-path is its parent's path, so unit 9 above gets ",1,5,"
                // and top-level units get an empty string. Every ancestor id appears in it between
                // commas.
                string parentPath = (node.PadreId != null && pathMap.ContainsKey(node.PadreId.Value))
                    ? pathMap[node.PadreId.Value] : "";

                sb.AppendFormat("<tr class='ua-row{0}' data-id='{1}' data-parent-path='{2}'>",
                    rowClass, node.Id, parentPath);

                // Nombre cell with indent and toggle
                sb.Append("<td>");
                // Nivel sets how many indent spans come before the toggle.
                for (int i = 0; i < node.Nivel; i++)
                    sb.Append("<span class='ua-indent'></span>");

                // Only units with children get a clickable toggle, whose element id is built from
                // the unit id; leaves show a bullet instead.
                if (hasChildren)
                    sb.AppendFormat("<span class='ua-toggle' id='toggle-{0}' onclick='toggleChildren({0})'>&#9660;</span>", node.Id);
                else
                    sb.Append("<span class='ua-toggle'>&bull;</span>");

                sb.AppendFormat("<span class='ua-nombre'>{0}</span>",
                    System.Web.HttpUtility.HtmlEncode(node.Nombre));
                sb.Append("</td>");

                // Siglas
                sb.AppendFormat("<td><span class='ua-siglas'>{0}</span></td>",
                    System.Web.HttpUtility.HtmlEncode(node.Siglas));

                // Posicion
                sb.AppendFormat("<td style='text-align:center'>{0}</td>", node.Posicion);

                // Estado
                sb.AppendFormat("<td>{0}</td>",
                    node.Activo
                        ? "<span style='color:#28a745'><i class='fas fa-check-circle'></i> Activo</span>"
                        : "<span style='color:#dc3545'><i class='fas fa-times-circle'></i> Inactivo</span>");

                // Acciones
                sb.Append("<td class='ua-actions'>");
                // Single quotes are escaped for the JavaScript string literals first. The result
                // is then HTML-encoded because it sits inside a double-quoted onclick attribute,
                // and the browser decodes the entities before the script runs. A missing short
                // name becomes an empty string.
                string jsName = System.Web.HttpUtility.HtmlEncode(node.Nombre.Replace("'", "\\'"));
                string jsCorto = System.Web.HttpUtility.HtmlEncode((node.NombreCorto ?? "").Replace("'", "\\'"));
                string jsSiglas = System.Web.HttpUtility.HtmlEncode(node.Siglas.Replace("'", "\\'"));

                // Add child
                sb.AppendFormat(
                    "<a href='javascript:void(0)' class='btn-add' title='Agregar sub-unidad' onclick=\"openAddModal({0}, '{1}')\"><i class='fas fa-plus'></i></a>",
                    node.Id, jsSiglas);

                // Edit
                sb.AppendFormat(
                    "<a href='javascript:void(0)' class='btn-edit' title='Editar' onclick=\"openEditModal({0}, '{1}', '{2}', '{3}', {4})\"><i class='fas fa-pen'></i></a>",
                    node.Id, jsName, jsCorto, jsSiglas, node.Posicion);

                // Deactivate
                if (node.Activo)
                {
                    // The deactivate link appears only for active units; inactive rows instead
                    // carry the inactive class.
                    sb.AppendFormat(
                        "<a href='javascript:void(0)' class='btn-delete' title='Desactivar' onclick=\"confirmDeactivate({0}, '{1}')\"><i class='fas fa-ban'></i></a>",
                        node.Id, jsSiglas);
                }

                sb.Append("</td></tr>");
            }

            sb.Append("</tbody></table>");
            // The finished markup replaces the literal's text in a single assignment.
            litTree.Text = sb.ToString();
        }
    }
}
