/*
 * Serves an admin-only page that lists users, creates and edits them, deletes them and sets their
 * roles, all drawn as HTML strings into Literal controls. Page_Load checks the session roles, then
 * reads the standard __doPostBack target and argument fields to run a delete or open the roles
 * modal, and otherwise renders the unit dropdown and users table. The save buttons' click handlers
 * run after Page_Load, write through UserBL and LogBL, and render again. Every change is first
 * checked against UserBL.GetUsersForAdmin for the current user.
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
    /// User settings page.
    /// Users are assigned to Unidades Administrativas.
    /// </summary>
    public partial class SettingsUsers : System.Web.UI.Page
    {
        /// <summary>
        /// Id of the logged-in user, read from session on each access; the unboxing cast needs
        /// Session["UserId"] to hold an int.
        /// </summary>
        private int nUserId => (int)Session["UserId"];
        private List<string> lstRoles => Session["Roles"] as List<string>;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Checking for null first keeps the Contains call from running on a missing roles
            // list; any session without the admin role is sent to Logout.aspx.
            if (Session["Roles"] == null || !lstRoles.Contains(Constants.RoleADMIN))
            {
                Response.Redirect("Logout.aspx");
                return;
            }

            // Render submenu navigation
            litSettingsMenu.Text = SettingsMenuHelper.RenderMenu("users", nUserId);

            // Handle postback for delete
            string eventTarget = Request[postEventSourceID];
            string eventArg = Request[postEventArgumentID];
            // The "DeleteUser" target comes from the table's delete link, with the user id as its
            // argument; after the delete the code goes on so the table is rendered without that
            // user.
            if (eventTarget == "DeleteUser" && !string.IsNullOrEmpty(eventArg))
            {
                int userId;
                // The id must parse and belong to the list this admin may manage, so a posted id
                // outside that list deletes nothing.
                if (int.TryParse(eventArg, out userId) && UserBL.GetUsersForAdmin(nUserId).Any(u => u.Id == userId))
                {
                    // The name is read before DeleteUser so the log entry can still record it.
                    var userData = UserBL.GetUserById(userId);
                    if (userData != null)
                        LogBL.AddLog("ELIMINAR USUARIO", nUserId, userId, userData.FullName);
                    UserBL.DeleteUser(userId);
                }
            }

            // Handle roles postback - user selected from modal
            if (eventTarget == "LoadRoles" && !string.IsNullOrEmpty(eventArg))
            {
                int targetUserId;
                if (int.TryParse(eventArg, out targetUserId))
                {
                    // LoadRolesModal renders the dropdown and table itself, so returning here
                    // skips the render below and avoids a second pass.
                    LoadRolesModal(targetUserId);
                    return;
                }
            }

            if (!IsPostBack)
            {
                // Only the first GET builds the dropdown here; each postback handler that changes
                // data calls RenderUADropdown itself.
                RenderUADropdown();
            }

            RenderUsersTable();
        }

        #region UA Dropdown

        private void RenderUADropdown()
        {
            var unidades = UnidadAdministrativaBL.GetVisibleUnidades(nUserId);
            var sb = new StringBuilder();
            // A plain HTML select rather than a server control, so its value comes back only
            // through Request.Form["ddlUA"].
            sb.Append("<select name='ddlUA' id='ddlUA' style='width:100%; padding:8px; margin-bottom:12px; border:1px solid #ccc; border-radius:4px;'>");
            // The empty-valued option fails int.TryParse on save, which leaves the unit unset.
            sb.Append("<option value=''>-- Seleccione --</option>");
            foreach (var ua in unidades)
            {
                sb.AppendFormat("<option value='{0}'>{1} - {2}</option>",
                    ua.Id,
                    System.Web.HttpUtility.HtmlEncode(ua.Siglas),
                    System.Web.HttpUtility.HtmlEncode(ua.Nombre));
            }
            sb.Append("</select>");
            litUADropdown.Text = sb.ToString();
        }

        #endregion

        #region Users Table

        private void RenderUsersTable()
        {
            var users = UserBL.GetUsersForAdmin(nUserId);

            var sb = new StringBuilder();
            sb.Append("<table class='usr-table'>");
            sb.Append("<thead><tr>");
            sb.Append("<th>Nombre</th>");
            sb.Append("<th>Tel&eacute;fono</th>");
            sb.Append("<th>Correo</th>");
            sb.Append("<th>Unidad Adm.</th>");
            sb.Append("<th>Usuario</th>");
            sb.Append("<th>Roles</th>");
            sb.Append("<th>Estado</th>");
            sb.Append("<th>Acciones</th>");
            sb.Append("</tr></thead>");
            sb.Append("<tbody>");

            // Inactive users get the extra "inactive" row class and a red icon in the status
            // column.
            foreach (var user in users)
            {
                string rowClass = user.ActiveFlag ? "" : " inactive";
                sb.AppendFormat("<tr class='usr-row{0}'>", rowClass);

                // Nombre completo
                string fullName = System.Web.HttpUtility.HtmlEncode(
                    user.Firstname + " " + user.Lastname +
                    (string.IsNullOrEmpty(user.Lastname2) ? "" : " " + user.Lastname2));
                sb.AppendFormat("<td><strong>{0}</strong></td>", fullName);

                // Telefono
                sb.AppendFormat("<td>{0}</td>",
                    System.Web.HttpUtility.HtmlEncode(user.Phone ?? ""));

                // Correo
                sb.AppendFormat("<td>{0}</td>",
                    System.Web.HttpUtility.HtmlEncode(user.Email ?? ""));

                // Unidad Administrativa
                sb.Append("<td>");
                if (!string.IsNullOrEmpty(user.UASiglas))
                {
                    sb.AppendFormat("<span class='usr-siglas'>{0}</span>",
                        System.Web.HttpUtility.HtmlEncode(user.UASiglas));
                }
                sb.Append("</td>");

                // Usuario (username)
                sb.AppendFormat("<td><span class='usr-username'>{0}</span></td>",
                    System.Web.HttpUtility.HtmlEncode(user.Username ?? ""));

                // Roles
                sb.Append("<td>");
                foreach (var role in user.Roles)
                {
                    sb.AppendFormat("<span class='usr-role-badge'>{0}</span>",
                        System.Web.HttpUtility.HtmlEncode(role));
                }
                sb.Append("</td>");

                // Estado
                sb.AppendFormat("<td>{0}</td>",
                    user.ActiveFlag
                        ? "<span style='color:#28a745'><i class='fas fa-check-circle'></i></span>"
                        : "<span style='color:#dc3545'><i class='fas fa-times-circle'></i></span>");

                // Acciones
                sb.Append("<td class='usr-actions'>");
                // Each value goes through JsEscape because it is placed inside a single-quoted
                // JavaScript string within a double-quoted onclick attribute.
                string jsFirst = JsEscape(user.Firstname);
                string jsLast = JsEscape(user.Lastname);
                string jsLast2 = JsEscape(user.Lastname2 ?? "");
                string jsPhone = JsEscape(user.Phone ?? "");
                string jsEmail = JsEscape(user.Email ?? "");
                string jsFullName = JsEscape(user.FullName);

                // The last argument is the unit id, or an empty string when the user has none, so
                // the edit modal can preselect the dropdown.
                sb.AppendFormat(
                    "<a href='javascript:void(0)' class='btn-edit' title='Editar' onclick=\"openUserModal({0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}')\"><i class='fas fa-pen'></i></a>",
                    user.Id, jsFirst, jsLast, jsLast2, jsPhone, jsEmail,
                    user.UnidadAdministrativaId.HasValue ? user.UnidadAdministrativaId.Value.ToString() : "");

                sb.AppendFormat(
                    "<a href='javascript:void(0)' class='btn-roles' title='Roles' onclick=\"openRolesModal({0}, '{1}')\"><i class='fas fa-user-shield'></i></a>",
                    user.Id, jsFullName);

                sb.AppendFormat(
                    "<a href='javascript:void(0)' class='btn-delete' title='Eliminar' onclick=\"confirmDelete({0}, '{1}')\"><i class='fas fa-trash'></i></a>",
                    user.Id, jsFullName);

                sb.Append("</td></tr>");
            }

            sb.Append("</tbody></table>");

            // The table is still written when the list is empty; the message is appended below the
            // empty table.
            if (!users.Any())
            {
                sb.Append("<p style='text-align:center; color:#999; margin-top:20px;'>No hay usuarios registrados.</p>");
            }

            litUsers.Text = sb.ToString();
        }

        #endregion

        #region Roles Modal

        private void LoadRolesModal(int userId)
        {
            // Re-render the UA dropdown and users table (stay on page)
            RenderUADropdown();
            // Rendered again because the early return in Page_Load skips its own render.
            RenderUsersTable();

            // Kept in a hidden field so btnSaveRoles_Click knows which user the checked roles
            // belong to.
            hfRolesUserId.Value = userId.ToString();

            // Render role checkboxes
            var existingRoles = UserBL.GetUserRoles(userId);
            var existingRoleIds = new HashSet<int>(existingRoles.Select(r => r.Id));

            // Page_Load has already redirected users without the admin role, so on this path the
            // flag is true.
            bool isGeneralAdmin = lstRoles.Contains(Constants.RoleADMIN);
            var allRoles = UserBL.GetAllActiveRoles(isGeneralAdmin);

            var sb = new StringBuilder();
            foreach (var role in allRoles)
            {
                // Roles the user already holds are shown checked, so saving without changes posts
                // the same set back.
                bool isChecked = existingRoleIds.Contains(role.Id);
                sb.AppendFormat(
                    "<label><input type='checkbox' name='selectedRoles' value='{0}'{1} /> {2}</label>",
                    role.Id,
                    isChecked ? " checked" : "",
                    System.Web.HttpUtility.HtmlEncode(role.Name));
            }
            litRolesCheckboxes.Text = sb.ToString();

            // Open modal via script
            string script = "document.getElementById('rolesModal').classList.add('active');";
            // The modal is opened by a startup script because it is built on the server during a
            // postback.
            System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "openRoles", script, true);
        }

        #endregion

        #region Save Handlers

        protected void btnSaveUser_Click(object sender, EventArgs e)
        {
            string firstname = txtFirstname.Text.Trim();
            string lastname = txtLastname.Text.Trim();
            string lastname2 = txtLastname2.Text.Trim();
            string phone = txtPhone.Text.Trim();
            string email = txtEmail.Text.Trim();

            int? uaId = null;
            int uaVal;
            // A missing or empty ddlUA value leaves uaId null.
            if (int.TryParse(Request.Form["ddlUA"], out uaVal))
            {
                uaId = uaVal;
            }

            // Without both names nothing is saved, and the table from Page_Load stays as rendered.
            if (string.IsNullOrEmpty(firstname) || string.IsNullOrEmpty(lastname))
                return;

            // A value in hfUserId means edit mode; an empty one means a new user.
            string editUserId = hfUserId.Value;
            if (!string.IsNullOrEmpty(editUserId))
            {
                // Edit mode
                int uid;
                if (int.TryParse(editUserId, out uid) && UserBL.GetUsersForAdmin(nUserId).Any(u => u.Id == uid))
                {
                    var user = UserBL.GetUserById(uid);
                    // The current active flag is passed back unchanged, and true is used if the
                    // user cannot be loaded.
                    bool activeFlag = user != null ? user.ActiveFlag : true;
                    UserBL.UpdateUser(uid, firstname, lastname, lastname2, phone, email, uaId, activeFlag, nUserId);
                    LogBL.AddLog("ACTUALIZAR USUARIO", nUserId, uid, firstname + " " + lastname);
                }
            }
            else
            {
                // Create mode - if no UA selected, default to creator's own UA
                if (!uaId.HasValue)
                {
                    // Assumes Session["User"] holds the logged-in Users record; its unit becomes
                    // the default for a new user.
                    var adminUser = (PELBENEX.DA.Users)Session["User"];
                    if (adminUser.UnidadAdministrativaId.HasValue)
                        uaId = adminUser.UnidadAdministrativaId;
                }

                var newUser = UserBL.CreateUser(firstname, lastname, lastname2, phone, email, uaId, nUserId);
                LogBL.AddLog("NUEVO USUARIO", nUserId, newUser.Id, newUser.FullName);
            }

            // Rendered again because Page_Load drew the table before this handler changed the
            // data.
            RenderUADropdown();
            RenderUsersTable();
        }

        protected void btnSaveRoles_Click(object sender, EventArgs e)
        {
            int editUserId;
            // The same membership check as delete, so roles are only set for users this admin may
            // manage.
            if (!int.TryParse(hfRolesUserId.Value, out editUserId) || !UserBL.GetUsersForAdmin(nUserId).Any(u => u.Id == editUserId))
                return;

            // Unchecked boxes are not posted, so if none are checked this is null and an empty
            // list goes to AddUserRoles.
            var roleValues = Request.Form.GetValues("selectedRoles");
            var selectedIds = new List<int>();
            if (roleValues != null)
            {
                foreach (var val in roleValues)
                {
                    int rid;
                    if (int.TryParse(val, out rid))
                        selectedIds.Add(rid);
                }
            }

            UserBL.AddUserRoles(editUserId, selectedIds, DateTime.Now, nUserId);

            // Log
            var roles = UserBL.GetUserRoles(editUserId);
            var roleNames = string.Join(", ", roles.Select(r => r.Name));
            LogBL.AddLog("MODIFICAR ROLES DE USUARIO", nUserId, editUserId, roleNames);

            RenderUADropdown();
            RenderUsersTable();
        }

        #endregion

        private string JsEscape(string s)
        {
            // Null becomes an empty string so the generated onclick always has a quoted argument.
            if (s == null) return "";
            // Escaped for the JS string and then for the onclick="..." attribute that holds it
            return System.Web.HttpUtility.HtmlAttributeEncode(s.Replace("\\", "\\\\")
                     .Replace("'", "\\'")
                     .Replace("\"", "\\\"")
                     .Replace("\n", "")
                     .Replace("\r", ""));
        }
    }
}
