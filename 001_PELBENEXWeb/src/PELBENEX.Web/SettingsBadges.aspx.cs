/*
 * Admin page that lists, creates, renames and deletes tags, with visibility and edit rights scoped
 * by the user's administrative unit. Page_Load checks the admin role, renders the menu, handles a
 * hand-raised "DeleteTag" postback, then builds the tag table as raw HTML into a literal. Users in
 * a system-admin unit, users without a unit, and sessions whose user row is missing see and manage
 * every tag. Other users see and manage only tags created by users of their own unit. The save
 * button inserts or updates depending on the hidden id field, and CanManageTag applies the same
 * scope as the listing to edits and deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using PELBENEX.DA;
using PELBENEX.BL;

namespace PELBENEX.Web
{
    public partial class SettingsBadges : System.Web.UI.Page
    {
        /// <summary>
        /// Unboxes the session value, so it relies on the login flow having stored an int under
        /// UserId.
        /// </summary>
        private int nUserId { get { return (int)Session["UserId"]; } }
        private List<string> lstRoles { get { return Session["Roles"] as List<string>; } }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["Roles"] == null || !lstRoles.Contains(Constants.RoleADMIN))
            {
                Response.Redirect("Logout.aspx");
                return;
            }

            litSettingsMenu.Text = PELBENEX.Web.SettingsMenuHelper.RenderMenu("badges", nUserId);

            // Manejar postback de eliminación
            string eventTarget = Request[postEventSourceID];
            // The raw event target and argument fields let client script request a delete without
            // a server control; a non-numeric argument is ignored.
            string eventArg = Request[postEventArgumentID];

            if (eventTarget == "DeleteTag" && !string.IsNullOrEmpty(eventArg))
            {
                int tagId;
                if (int.TryParse(eventArg, out tagId))
                {
                    DeleteTag(tagId);
                }
            }

            // Runs after any delete so the rendered table no longer shows the removed tag.
            RenderTagsTable();
        }

        private void RenderTagsTable()
        {
            using (pelbenexEntities ctx = new pelbenexEntities())
            {
                var currentUser = ctx.Users.Find(nUserId);
                bool isAdminSistema = currentUser != null && UnidadAdministrativaBL.IsAdminSistema(currentUser.UnidadAdministrativaId);

                List<Tags> listTags;

                // A missing user record or a user with no unit falls back to seeing all tags, the
                // same as a system admin.
                if (isAdminSistema || currentUser == null || !currentUser.UnidadAdministrativaId.HasValue)
                {
                    listTags = ctx.Tags.OrderBy(t => t.Name).ToList();
                }
                else
                {
                    int myUAId = currentUser.UnidadAdministrativaId.Value;
                    // The unit's user ids are loaded into a list first so Contains can become an
                    // IN filter in the tag query.
                    var usersInMyUA = ctx.Users.Where(u => u.UnidadAdministrativaId.HasValue && u.UnidadAdministrativaId.Value == myUAId)
                                               .Select(u => u.Id).ToList();
                    listTags = ctx.Tags.Where(t => usersInMyUA.Contains(t.CreatedBy))
                                       .OrderBy(t => t.Name).ToList();
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("<table class='tag-table'>");
                sb.Append("<thead><tr>");
                sb.Append("<th>Nombre</th>");
                sb.Append("<th>Acciones</th>");
                sb.Append("</tr></thead><tbody>");

                foreach (var tag in listTags)
                {
                    // The name is JS-escaped first and then attribute-encoded, because the browser
                    // decodes the onclick attribute before running it; O'Neil becomes O\'Neil, and
                    // then the quote is entity-encoded inside the attribute.
                    string jsName = HttpUtility.HtmlAttributeEncode(JsEscape(tag.Name ?? ""));

                    sb.AppendFormat("<tr>");
                    sb.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(tag.Name));

                    sb.Append("<td class='tag-actions'>");
                    sb.AppendFormat(
                        "<a href='javascript:void(0)' class='btn-edit' onclick=\"openTagModal({0}, '{1}')\"><i class='fas fa-pen'></i> Editar</a>",
                        tag.Id, jsName);
                    sb.AppendFormat(
                        "<a href='javascript:void(0)' class='btn-delete' onclick=\"confirmDeleteTag({0}, '{1}')\"><i class='fas fa-trash'></i> Eliminar</a>",
                        tag.Id, jsName);
                    sb.Append("</td></tr>");
                }

                sb.Append("</tbody></table>");

                // The header row is still emitted when the list is empty, and the message follows
                // the empty table.
                if (!listTags.Any())
                {
                    sb.Append("<p style='text-align:center; color:#999; margin-top:20px;'>No hay tags registrados.</p>");
                }

                litTags.Text = sb.ToString();
            }
        }

        protected void btnSaveTag_Click(object sender, EventArgs e)
        {
            string nombre = txtTagName.Text.Trim();
            // Names that are blank after trimming are dropped without any feedback.
            if (string.IsNullOrEmpty(nombre)) return;

            string tagIdStr = hfTagId.Value;
            int tagId;

            using (pelbenexEntities ctx = new pelbenexEntities())
            {
                // An empty hidden id means create. A non-numeric value such as "abc" fails
                // TryParse and also falls through to the insert branch.
                if (!string.IsNullOrEmpty(tagIdStr) && int.TryParse(tagIdStr, out tagId))
                {
                    Tags tag = ctx.Tags.Find(tagId);
                    // A missing tag, or one outside the user's unit, is left unchanged without an
                    // error.
                    if (tag != null && CanManageTag(ctx, tag))
                    {
                        tag.Name = nombre;
                        tag.LastUpdated = DateTime.Now;
                        tag.LastUpdatedBy = nUserId;
                        ctx.SaveChanges();
                        LogBL.AddLog("ACTUALIZAR TAG", nUserId, tag.Id, tag.Name);
                    }
                }
                else
                {
                    Tags tag = new Tags
                    {
                        Name = nombre,
                        Created = DateTime.Now,
                        CreatedBy = nUserId,
                        LastUpdated = DateTime.Now,
                        LastUpdatedBy = nUserId
                    };
                    ctx.Tags.Add(tag);
                    ctx.SaveChanges();
                    // The Id is read after SaveChanges, which fills in the generated key.
                    LogBL.AddLog("NUEVO TAG", nUserId, tag.Id, tag.Name);
                }
            }

            // Page_Load has already rendered the table before this click handler runs, so
            // rendering again shows the saved change.
            RenderTagsTable();
        }

        private void DeleteTag(int tagId)
        {
            using (pelbenexEntities ctx = new pelbenexEntities())
            {
                Tags tag = ctx.Tags.Find(tagId);
                if (tag != null && CanManageTag(ctx, tag))
                {
                    // The log entry is written before Remove, while the tag's id and name are
                    // still loaded.
                    LogBL.AddLog("ELIMINAR TAG", nUserId, tag.Id, tag.Name);
                    ctx.Tags.Remove(tag);
                    ctx.SaveChanges();
                }
            }
        }

        private bool CanManageTag(pelbenexEntities ctx, Tags tag)
        {
            var currentUser = ctx.Users.Find(nUserId);
            if (currentUser == null || !currentUser.UnidadAdministrativaId.HasValue || UnidadAdministrativaBL.IsAdminSistema(currentUser.UnidadAdministrativaId))
                return true;
            int myUAId = currentUser.UnidadAdministrativaId.Value;
            var creatorId = tag.CreatedBy;
            // Returns false when the creator's row is gone or the creator has no unit.
            return ctx.Users.Any(u => u.Id == creatorId && u.UnidadAdministrativaId.HasValue && u.UnidadAdministrativaId.Value == myUAId);
        }

        /// <summary>
        /// Backslashes are doubled first so the ones added for quotes are not doubled again; CR and
        /// LF are removed rather than escaped.
        /// </summary>
        private string JsEscape(string s)
        {
            if (s == null) return "";
            return s.Replace("\\", "\\\\")
                    .Replace("'", "\\'")
                    .Replace("\"", "\\\"")
                    .Replace("\n", "")
                    .Replace("\r", "");
        }
    }
}
