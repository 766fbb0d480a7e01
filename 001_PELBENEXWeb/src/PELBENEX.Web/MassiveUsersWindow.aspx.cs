/*
 * Lets an administrator create users in bulk from an uploaded .xlsx sheet. The upload handler
 * checks the file, then looks up the two roles every new user receives and builds an index of
 * active administrative units keyed by siglas. It then reads name, siglas and email from each data
 * row. Each row is checked, created through UserBL, given both roles and logged, with a two-second
 * pause after each attempted creation. Rows that fail a check are recorded as OMITIDO without
 * creating anything. At the end the upload panel is hidden and an HTML table with one line per
 * read row is written into the literal.
 */
using ClosedXML.Excel;
using PELBENEX.BL;
using PELBENEX.DA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PELBENEX.Web
{
    public partial class MassiveUsersWindow : System.Web.UI.Page
    {
        /// <summary>
        /// Current user id, cast straight from session. It is read only after Page_Load has
        /// confirmed an administrator session, and it is passed as the acting user to every create,
        /// role and log call.
        /// </summary>
        private int nUserId { get { return (int)Session["UserId"]; } }
        /// <summary>
        /// The as-cast yields null when the session entry is missing or holds another type, which
        /// is why Page_Load tests the session entry before calling Contains.
        /// </summary>
        private List<string> lstRoles { get { return Session["Roles"] as List<string>; } }

        /// <summary>
        /// One data row of the sheet with a non-blank name, each cell trimmed: column 1 is the full
        /// name, column 2 the unit siglas, column 3 the email.
        /// </summary>
        class UserRow
        {
            public string Nombre { get; set; }
            public string Siglas { get; set; }
            public string Correo { get; set; }
        }

        /// <summary>
        /// One line of the results table. Every entry in rows produces exactly one, and Username is
        /// filled only when the user was created.
        /// </summary>
        class UserResult
        {
            public string Nombre { get; set; }
            public string Siglas { get; set; }
            public string Correo { get; set; }
            public string Status { get; set; }   // "OK", "OMITIDO", "ERROR"
            public string Detail { get; set; }
            public string Username { get; set; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A session without roles, or without the administrator role, is sent to Logout.aspx
            // on every request, including the upload postback.
            if (Session["Roles"] == null || !lstRoles.Contains(Constants.RoleADMIN))
            {
                Response.Redirect("Logout.aspx");
                return;
            }
        }

        protected void btnDarDeAlta_Click(object sender, EventArgs e)
        {
            if (!fileUpload1.HasFile)
            {
                lblStatus.ForeColor = Color.Red;
                lblStatus.Text = "Seleccione un archivo XLSX.";
                return;
            }

            string ext = Path.GetExtension(fileUpload1.FileName).ToLower();
            if (ext != ".xlsx")
            {
                lblStatus.ForeColor = Color.Red;
                lblStatus.Text = "El archivo debe ser formato .xlsx";
                return;
            }

            // Look up role IDs for CONSULTA and ESCANEAR by name
            int? roleConsultaId = null;
            int? roleEscanearId = null;
            using (pelbenexEntities db = new pelbenexEntities())
            {
                // Both roles are matched by name and must be active. If several rows share a name,
                // the first match is used.
                var roleConsulta = db.Roles.FirstOrDefault(r => r.Name == Constants.RoleREAD && r.ActiveFlag == true);
                var roleEscanear = db.Roles.FirstOrDefault(r => r.Name == "ESCANEAR" && r.ActiveFlag == true);
                if (roleConsulta != null) roleConsultaId = roleConsulta.Id;
                if (roleEscanear != null) roleEscanearId = roleEscanear.Id;
            }

            // Nothing is read or created unless both roles were found, so no user is ever created
            // with only one of them.
            if (!roleConsultaId.HasValue || !roleEscanearId.HasValue)
            {
                lblStatus.ForeColor = Color.Red;
                lblStatus.Text = "No se encontraron los roles CONSULTA y/o ESCANEAR en el sistema.";
                return;
            }

            var roleIds = new List<int> { roleConsultaId.Value, roleEscanearId.Value };

            // Build lookup for UnidadAdministrativa siglas
            Dictionary<string, int> uaLookup;
            using (pelbenexEntities db = new pelbenexEntities())
            {
                // Keys are siglas uppercased and trimmed, so row lookups ignore case and padding:
                // ' dga ' and 'DGA' hit the same unit. Siglas must be unique among active units
                // after this normalization, because ToDictionary throws on a repeated key.
                uaLookup = db.UnidadAdministrativa
                    .Where(ua => ua.Activo)
                    .ToDictionary(ua => ua.Siglas.ToUpper().Trim(), ua => ua.Id);
            }

            // Read XLSX using ClosedXML
            var rows = new List<UserRow>();
            // Only the first worksheet is read. The stream and workbook are disposed before any
            // database work begins. Any read failure, such as a file that is not a valid workbook,
            // is shown in the label and ends the click.
            try
            {
                using (Stream stream = fileUpload1.FileContent)
                using (XLWorkbook workbook = new XLWorkbook(stream))
                {
                    var worksheet = workbook.Worksheets.First();
                    // LastRowUsed returns null for an empty sheet, which becomes 0 so the loop
                    // does not run.
                    var lastRow = worksheet.LastRowUsed()?.RowNumber() ?? 0;
                    for (int r = 2; r <= lastRow; r++) // Row 1 = headers
                    {
                        string nombre = worksheet.Cell(r, 1).GetString()?.Trim();
                        string siglas = worksheet.Cell(r, 2).GetString()?.Trim();
                        string correo = worksheet.Cell(r, 3).GetString()?.Trim();

                        // Rows with a blank name are dropped silently. They get no result line and
                        // are not counted in the totals, so rows.Count can be smaller than the
                        // number of data rows in the sheet.
                        if (string.IsNullOrWhiteSpace(nombre))
                            continue;

                        rows.Add(new UserRow { Nombre = nombre, Siglas = siglas, Correo = correo });
                    }
                }
            }
            catch (Exception ex)
            {
                lblStatus.ForeColor = Color.Red;
                lblStatus.Text = "Error al leer el archivo: " + ex.Message;
                return;
            }

            // A sheet with only the header row ends here with an orange warning.
            if (!rows.Any())
            {
                lblStatus.ForeColor = Color.Orange;
                lblStatus.Text = "El archivo no contiene registros.";
                return;
            }

            // Extend ExecutionTimeout for large batches
            Server.ScriptTimeout = 600 + rows.Count * 2; // 10 minutes, plus the 2-second pause between users

            // Process each row
            var results = new List<UserResult>();
            int createdCount = 0, errorCount = 0, skippedCount = 0;

            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var result = new UserResult { Nombre = row.Nombre, Siglas = row.Siglas, Correo = row.Correo };

                try
                {
                    // Parse full name
                    string firstname, lastname, lastname2;
                    // ParseFullName takes the last two words as surnames, so a name needs at least
                    // two words to pass the check below.
                    ParseFullName(row.Nombre, out firstname, out lastname, out lastname2);

                    if (string.IsNullOrWhiteSpace(firstname) || string.IsNullOrWhiteSpace(lastname))
                    {
                        // Skipped rows add their result and continue. This bypasses the shared Add
                        // at the end of the loop body and the pause, so each row still enters
                        // results exactly once.
                        result.Status = "OMITIDO";
                        result.Detail = "Nombre incompleto (se requiere al menos nombre y apellido)";
                        skippedCount++;
                        results.Add(result);
                        continue;
                    }

                    // Resolve UnidadAdministrativaId from siglas
                    int? uaId = null;
                    // Siglas are optional. A blank cell leaves uaId null and the user is created
                    // without a unit, while non-blank siglas that match no active unit skip the
                    // row.
                    if (!string.IsNullOrWhiteSpace(row.Siglas))
                    {
                        string siglasUpper = row.Siglas.ToUpper().Trim();
                        if (uaLookup.ContainsKey(siglasUpper))
                        {
                            uaId = uaLookup[siglasUpper];
                        }
                        else
                        {
                            result.Status = "OMITIDO";
                            result.Detail = "Unidad Administrativa '" + row.Siglas + "' no encontrada";
                            skippedCount++;
                            results.Add(result);
                            continue;
                        }
                    }

                    // Check if email already exists on an ACTIVE user
                    if (!string.IsNullOrWhiteSpace(row.Correo))
                    {
                        // Only an active user with exactly this email blocks the row; a match on
                        // an inactive user does not.
                        using (pelbenexEntities db = new pelbenexEntities())
                        {
                            var existingUser = db.Users.FirstOrDefault(u => u.Email == row.Correo.Trim() && u.ActiveFlag == true);
                            if (existingUser != null)
                            {
                                result.Status = "OMITIDO";
                                result.Detail = "Ya existe un usuario activo con este correo (" + existingUser.Username + ")";
                                skippedCount++;
                                results.Add(result);
                                continue;
                            }
                        }
                    }

                    // Create user
                    Users newUser = UserBL.CreateUser(
                        firstname, lastname, lastname2,
                        null, row.Correo, uaId, nUserId);

                    // Assign roles
                    UserBL.AddUserRoles(newUser.Id, roleIds, DateTime.Now, nUserId);

                    // Log
                    LogBL.AddLog("NUEVO USUARIO (MASIVO)", nUserId, newUser.Id, newUser.FullName);

                    // Reached only when creation, role assignment and logging all returned. If any
                    // of them throws, the catch marks the row ERROR with the exception message,
                    // even when the user row had already been created by then.
                    result.Status = "OK";
                    result.Detail = "Usuario: " + newUser.Username;
                    result.Username = newUser.Username;
                    createdCount++;
                }
                catch (Exception ex)
                {
                    result.Status = "ERROR";
                    result.Detail = ex.Message;
                    errorCount++;
                }

                // Created and failed rows are added here.
                results.Add(result);

                // 2-second pause between users
                if (i < rows.Count - 1)
                {
                    // The pause follows each created or failed row except the last, so four such
                    // rows cost three pauses, six seconds. Skipped rows never wait.
                    Thread.Sleep(2000);
                }
            }

            // Hide the upload form, show summary
            pnlUpload.Visible = false;
            // The upload panel is hidden once processing ends, even if every row failed or was
            // skipped. The three counts always add up to rows.Count.
            lblStatus.ForeColor = Color.Green;
            lblStatus.Text = string.Format("Proceso finalizado: {0} creados, {1} omitidos, {2} errores de {3} registros.",
                createdCount, skippedCount, errorCount, rows.Count);

            // Build results table HTML
            var sb = new StringBuilder();

            // Summary banner
            if (errorCount > 0)
            {
                // The error banner appears only when some row threw an exception; rows skipped as
                // OMITIDO still get the success banner.
                sb.Append("<div class='summary has-errors'><i class='fas fa-exclamation-triangle'></i> Algunos registros presentaron errores. Revise la tabla de resultados.</div>");
            }
            else
            {
                sb.Append("<div class='summary'><i class='fas fa-check-circle'></i> Todos los registros fueron procesados exitosamente.</div>");
            }

            sb.Append("<table class='results-table'>");
            sb.Append("<thead><tr><th>#</th><th>Nombre</th><th>Siglas</th><th>Correo</th><th>Resultado</th><th>Detalle</th></tr></thead>");
            sb.Append("<tbody>");

            for (int i = 0; i < results.Count; i++)
            {
                var r = results[i];
                // Status holds one of three fixed values, so it is written without encoding. Any
                // value other than OK or ERROR gets the skip style.
                string cssClass = r.Status == "OK" ? "result-ok" :
                                  r.Status == "ERROR" ? "result-err" : "result-skip";

                // Every value taken from the sheet or from an exception message is HTML-encoded
                // before entering the literal. The first column is the 1-based position in
                // results, not the sheet row.
                sb.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td class='{4}'><strong>{5}</strong></td><td>{6}</td></tr>",
                    i + 1,
                    HttpUtility.HtmlEncode(r.Nombre),
                    HttpUtility.HtmlEncode(r.Siglas ?? ""),
                    HttpUtility.HtmlEncode(r.Correo ?? ""),
                    cssClass,
                    r.Status,
                    HttpUtility.HtmlEncode(r.Detail ?? ""));
            }

            sb.Append("</tbody></table>");

            litResults.Text = sb.ToString();
        }

        /// <summary>
        /// Parses a full name into firstname, lastname, and lastname2.
        /// Handles 3+ word names by using the last two words as apellidos.
        /// Handles 2-word names as nombre + apellido.
        /// </summary>
        private void ParseFullName(string fullName, out string firstname, out string lastname, out string lastname2)
        {
            // Only spaces separate words, and repeated spaces are ignored. 'A B C D' gives
            // firstname 'A B', lastname 'C' and lastname2 'D'. 'A B' gives 'A' and 'B' with an
            // empty second surname. A single word leaves lastname empty, which the caller treats
            // as an incomplete name.
            var parts = fullName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 3)
            {
                // Last word = lastname2 (apellido materno), second-to-last = lastname (apellido paterno)
                lastname2 = parts[parts.Length - 1];
                lastname = parts[parts.Length - 2];
                firstname = string.Join(" ", parts.Take(parts.Length - 2));
            }
            else if (parts.Length == 2)
            {
                firstname = parts[0];
                lastname = parts[1];
                lastname2 = "";
            }
            else if (parts.Length == 1)
            {
                firstname = parts[0];
                lastname = "";
                lastname2 = "";
            }
            else
            {
                firstname = "";
                lastname = "";
                lastname2 = "";
            }
        }
    }
}
