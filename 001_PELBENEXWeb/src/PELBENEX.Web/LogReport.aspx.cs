/*
 * Search page for the activity log. Page_Load first checks for a session user, then for the ADMIN
 * role in the session's role list, then for a system-admin administrative unit, redirecting to
 * Login, Home or Settings in that order. The first load fills the event and user filters. A search
 * turns the optional filters into arguments for LogBL.GetAllLogs and writes the results as an HTML
 * table into a literal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;
using System.Linq;

namespace PELBENEX.Web
{
    public partial class LogReport : System.Web.UI.Page
    {
        /// <summary>
        /// The session value is unboxed directly; Page_Load reads it only after confirming it is
        /// present.
        /// </summary>
        private int nUserId { get { return (int)Session["UserId"]; } }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["UserId"] == null) { Response.Redirect("Login.aspx"); return; }
            // Check Role
            if (Session["Roles"] == null || !(Session["Roles"] as List<string>).Contains(Constants.RoleADMIN)) { Response.Redirect("Home.aspx"); return; }

            // Solo Administradores del Sistema
            Users user = UserBL.GetUserById(nUserId);
            // A missing user record is handled like a non-admin unit.
            if (user == null || !UnidadAdministrativaBL.IsAdminSistema(user.UnidadAdministrativaId))
            { Response.Redirect("Settings.aspx"); return; }

            // The menu is rebuilt on every request, postbacks included, with "log" and the user
            // id.
            litSettingsMenu.Text = SettingsMenuHelper.RenderMenu("log", nUserId);

            if (!IsPostBack)
            {
                LoadFilters();
            }
        }

        private void LoadFilters()
        {
            // ToList materializes each query before the context is disposed at the end of the
            // block.
            using (pelbenexEntities dbAdmin = new pelbenexEntities())
            {
                // Load Events
                ddlEvents.DataSource = dbAdmin.Events.OrderBy(x => x.Name).ToList();
                ddlEvents.DataTextField = "Name";
                ddlEvents.DataValueField = "Id";
                ddlEvents.DataBind();

                // Load ALL Users (not just active ones)
                ddlUsers.DataSource = dbAdmin.Users.OrderBy(x => x.Firstname).ToList();
                ddlUsers.DataTextField = "FullName";
                ddlUsers.DataValueField = "Id";
                ddlUsers.DataBind();
            }
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            DateTime? from = null;
            DateTime? to = null;

            // Blank or unparseable dates leave that bound null; parsing follows the server's
            // current culture.
            if (DateTime.TryParse(txtFrom.Text, out DateTime f)) from = f;
            if (DateTime.TryParse(txtTo.Text, out DateTime t)) to = t;

            // No selection or a non-numeric value leaves the event filter at 0, while the user
            // filter uses null for the same case.
            int eventId = 0;
            if (!string.IsNullOrEmpty(ddlEvents.SelectedValue))
                int.TryParse(ddlEvents.SelectedValue, out eventId);

            int? userId = null;
            if (!string.IsNullOrEmpty(ddlUsers.SelectedValue))
            {
                if (int.TryParse(ddlUsers.SelectedValue, out int uid))
                    userId = uid;
            }

            var logs = LogBL.GetAllLogs(from, to, eventId, userId);
            RenderLogsTable(logs);
        }

        private void RenderLogsTable(List<Logs> logs)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table class='log-table'>");
            sb.Append("<thead><tr>");
            sb.Append("<th>Fecha</th>");
            sb.Append("<th>Usuario</th>");
            sb.Append("<th>Evento</th>");
            sb.Append("<th>Detalles</th>");
            sb.Append("</tr></thead><tbody>");

            foreach (var l in logs)
            {
                sb.Append("<tr>");
                // Timestamps render like 05/03/2024 14:07:09, day first.
                sb.AppendFormat("<td>{0:dd/MM/yyyy HH:mm:ss}</td>", l.Created);
                // A missing user or event gives an empty cell, and every text value is
                // HTML-encoded before insertion.
                sb.AppendFormat("<td>{0}</td>", System.Web.HttpUtility.HtmlEncode(l.Users != null ? l.Users.FullName : ""));
                sb.AppendFormat("<td>{0}</td>", System.Web.HttpUtility.HtmlEncode(l.Events != null ? l.Events.Name : ""));
                sb.AppendFormat("<td>{0}</td>", System.Web.HttpUtility.HtmlEncode(l.RelatedData ?? ""));
                sb.Append("</tr>");
            }

            sb.Append("</tbody></table>");

            // The header row is always written, and the empty notice follows the empty table.
            if (!logs.Any())
            {
                sb.Append("<p style='text-align:center; color:#999; margin-top:20px;'>No hay registros.</p>");
            }

            litLogs.Text = sb.ToString();
        }
    }
}
