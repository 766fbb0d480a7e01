/*
 * Drives the settings pages of the live site through Browser posts and checks both the rendered
 * HTML and the database rows behind it. Each test creates its own tags, users or UAs under unique
 * names and acts as the global administrator. Several tests repeat an action as the administrator
 * of another UA, to check that such a user cannot change records outside its own UA. Small helpers
 * read single values with Site.Scalar and create UAs through the BL. Many assertions compare one
 * concatenated SQL result with one expected string, so several columns are checked at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using PELBENEX.BL;
using Xunit;

namespace PELBENEX.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Returns the first column of the first row as a string, so ids, names and counts compare
        /// with string literals. A query with no rows throws.
        /// </summary>
        static string Id(string sql, params object[] values) => Convert.ToString(Site.Scalar(sql, values));

        static string RoleId(string name) => Id("SELECT Id FROM Roles WHERE Name = @p1", name);

        /// <summary>
        /// The third argument is made unique per call. The new id comes back as a string, ready for
        /// SQL parameters and form values.
        /// </summary>
        static string NewUA(string prefix, int? parentId = null) =>
            UnidadAdministrativaBL.AddUnidad("Unidad " + prefix, prefix, Site.Unique(prefix), 1, parentId).Id.ToString();

        [Fact]
        public void TagsAreCreatedRenamedAndDeleted_AUAAdminOnlyManagesItsUAsTags()
        {
            var b = Site.Admin().Get("SettingsBadges.aspx");
            var name = Site.Unique("Tag");
            // Saving with an empty hfTagId creates a tag; the same form sent with the tag's id
            // renames it.
            b.Post((b.Name("hfTagId"), ""), (b.Name("txtTagName"), name), (b.Name("btnSaveTag"), "Guardar"));
            var id = Id("SELECT Id FROM Tags WHERE Name = @p1", name);
            Assert.Contains($"openTagModal({id}, '{name}')", b.Html);

            b.Post((b.Name("hfTagId"), id), (b.Name("txtTagName"), name + "b"), (b.Name("btnSaveTag"), "Guardar"));
            Assert.Equal(name + "b", Id("SELECT Name FROM Tags WHERE Id = @p1", id));
            Assert.Contains("<td>" + name + "b</td>", b.Html);

            // A tag still on a folder and its document is deleted with its links: Search still finds both by name.
            var folder = new HierarchyBL().AddHierarchy(Site.Unique("Caja"), 1, null, 1, 1);
            var doc = new DocumentBL().AddManualDocument(folder.Id, Guid.NewGuid().ToString(), 1, folder.Name + ".pdf");
            new DocumentBL().AddTagsToDocument(doc.Id, new List<string> { name + "b" }, 1);
            new HierarchyBL().AddTagsToHierarchy(folder.Id, new List<string> { name + "b" }, 1);
            // DeleteTag is the postback target and the tag id its argument.
            b.PostBack("DeleteTag", id);
            Assert.Equal("0", Id("SELECT COUNT(*) FROM Tags WHERE Id = @p1", id));
            Assert.DoesNotContain("<td>" + name + "b</td>", b.Html);
            // After the deletion, a search by the folder name must still return 200 and list both
            // the document and the folder row.
            var search = Site.Admin().Get("Search.aspx");
            search.Post((search.Name("txtSearchQuery"), folder.Name), (search.Name("btnSearch"), "Buscar"));
            Assert.Equal(200, search.Status);
            Assert.Contains(doc.Id.ToString("D8"), search.Html);
            Assert.Contains("<td>Carpeta</td>", search.Html);

            // A UA administrator sees and manages only the tags made by users of its UA.
            b.Post((b.Name("hfTagId"), ""), (b.Name("txtTagName"), name), (b.Name("btnSaveTag"), "Guardar"));
            var adminTag = Id("SELECT Id FROM Tags WHERE Name = @p1", name);
            // A new UA gets its own administrator. That user's tag page must not show the global
            // administrator's tag, and must show a tag it creates itself.
            var uaAdmin = Site.NewUser(Id("SELECT Siglas FROM UnidadAdministrativa WHERE Id = @p1", NewUA("TG")), "ADMINISTRADOR");
            var u = new Browser().Login(uaAdmin.Username, uaAdmin.Password).Get("SettingsBadges.aspx");
            Assert.DoesNotContain(name, u.Html);
            u.Post((u.Name("hfTagId"), ""), (u.Name("txtTagName"), name + "ua"), (u.Name("btnSaveTag"), "Guardar"));
            Assert.Contains("<td>" + name + "ua</td>", u.Html);
            // The rename and delete attempts on the other tag are sent without checking their
            // pages. The final check is that the tag still exists under its name.
            u.Post((u.Name("hfTagId"), adminTag), (u.Name("txtTagName"), "otro"), (u.Name("btnSaveTag"), "Guardar"));
            u.PostBack("DeleteTag", adminTag);
            Assert.Equal(name, Id("SELECT Name FROM Tags WHERE Id = @p1", adminTag));
        }

        [Fact]
        public void AUserIsCreatedWithMailedCredentialsEditedGivenRolesAndDeleted()
        {
            // Mail is read from the run folder for the port in Site.Url, so it follows
            // PELBENEX_URL.
            var mail = Path.Combine(Site.Root, "var", "web-" + new Uri(Site.Url).Port, "mail");
            var ua = NewUA("US");
            var email = Site.Unique("alta") + "@pelbenex.local";
            var last = Site.Unique("Núñez");
            var b = Site.Admin().Get("SettingsUsers.aspx");
            Assert.Contains("PELBENEXModal.open('MassiveUsersWindow.aspx')", b.Html);
            Assert.Contains($"<option value='{ua}'>", b.Html);

            // ddlUA is posted under its plain name, unlike the other fields. The second last name
            // holds double quotes to exercise escaping in the page's script.
            b.Post((b.Name("hfUserId"), ""), (b.Name("txtFirstname"), "Lucía"), (b.Name("txtLastname"), last),
                (b.Name("txtLastname2"), "Ruiz \"Chico\""), (b.Name("txtPhone"), "5551234"), (b.Name("txtEmail"), email), ("ddlUA", ua),
                (b.Name("btnSaveUser"), "Guardar"));
            var row = Site.Query("SELECT Id, Username, Password, Firstname, UnidadAdministrativaId FROM Users WHERE Email = @p1", email).Rows[0];
            var id = row["Id"].ToString();
            // Substring(5) drops the five-letter prefix given to Unique and keeps its eight unique
            // characters. The expected username is the first initial plus the accent-free last
            // name in lower case, followed by those characters.
            Assert.Equal("lnunez" + last.Substring(5), row["Username"]);
            // Names are stored in upper case with their accents kept.
            Assert.Equal("LUCÍA", row["Firstname"]);
            Assert.Equal(ua, row["UnidadAdministrativaId"].ToString());
            Assert.Contains("<span class='usr-username'>" + row["Username"] + "</span>", b.Html);
            // The quotes must come back upper-cased, backslash-escaped and HTML-encoded inside a
            // single-quoted script argument.
            Assert.Contains("'RUIZ \\&quot;CHICO\\&quot;'", b.Html);
            var message = EmailTests.MailFor(mail, row["Username"].ToString());
            Assert.Contains("To: " + email, message);
            // The mailed password is compared in its HTML-encoded form.
            Assert.Contains(System.Net.WebUtility.HtmlEncode(row["Password"].ToString()), message);

            // Posting again with the user's id edits the same row. The second last name must come
            // back upper-cased and the phone as sent.
            b.Post((b.Name("hfUserId"), id), (b.Name("txtFirstname"), "Lucía"), (b.Name("txtLastname"), last),
                (b.Name("txtLastname2"), "Soto"), (b.Name("txtPhone"), "5559999"), (b.Name("txtEmail"), email), ("ddlUA", ua),
                (b.Name("btnSaveUser"), "Guardar"));
            Assert.Equal("SOTO 5559999", Id("SELECT CONCAT(Lastname2, ' ', Phone) FROM Users WHERE Id = @p1", id));

            // LoadRoles must open the roles modal. The save that follows posts no user id, so the
            // user comes from the hidden fields of the page LoadRoles returned.
            b.PostBack("LoadRoles", id);
            Assert.Contains("document.getElementById('rolesModal').classList.add('active');", b.Html);
            Assert.Contains($"name='selectedRoles' value='{RoleId("CONSULTA")}' />", b.Html);
            b.Post((b.Name("btnSaveRoles"), "Guardar roles"), ("selectedRoles", RoleId("CONSULTA")));
            Assert.Equal("CONSULTA", Id("SELECT GROUP_CONCAT(r.Name) FROM UserRoleXREF x JOIN Roles r ON r.Id = x.RoleId WHERE x.UserId = @p1", id));
            Assert.Contains("<span class='usr-role-badge'>", b.Html);

            // An administrator of another UA can't edit, give roles to or delete this user.
            var uaAdmin = Site.NewUser(Id("SELECT Siglas FROM UnidadAdministrativa WHERE Id = @p1", NewUA("UX")), "ADMINISTRADOR");
            var u = new Browser().Login(uaAdmin.Username, uaAdmin.Password).Get("SettingsUsers.aspx");
            u.Post((u.Name("hfUserId"), id), (u.Name("txtFirstname"), "Otro"), (u.Name("txtLastname"), "Nombre"), (u.Name("btnSaveUser"), "Guardar"));
            u.Post((u.Name("hfRolesUserId"), id), (u.Name("btnSaveRoles"), "Guardar roles"));
            u.PostBack("DeleteUser", id);
            Assert.Equal("LUCÍA CONSULTA", Id("SELECT CONCAT(MAX(u.Firstname), ' ', GROUP_CONCAT(r.Name)) FROM Users u JOIN UserRoleXREF x ON x.UserId = u.Id JOIN Roles r ON r.Id = x.RoleId WHERE u.Id = @p1", id));

            // The global administrator's delete removes the row and the user's roles button from
            // the page.
            b.PostBack("DeleteUser", id);
            Assert.Equal("0", Id("SELECT COUNT(*) FROM Users WHERE Id = @p1", id));
            Assert.DoesNotContain($"openRolesModal({id},", b.Html);
        }

        [Fact]
        public void BulkUsersFromAnXlsxAreCreatedOrReportedAsOmitted()
        {
            // The data rows are: a valid row with siglas in lower case, a row with unknown siglas,
            // a one-word name, and an email already used by an active user.
            var siglas = Id("SELECT Siglas FROM UnidadAdministrativa WHERE Id = @p1", NewUA("BK"));
            // A user with no UA, used only for its email.
            var existing = Site.NewUser(null, "CONSULTA");
            var email = Site.Unique("masivo") + "@pelbenex.local";
            byte[] xlsx;
            using (var wb = new XLWorkbook())
            using (var ms = new MemoryStream())
            {
                var ws = wb.Worksheets.Add("Usuarios");
                var rows = new[]
                {
                    new[] { "Nombre", "Siglas", "Correo" },
                    new[] { "Mario Alberto Bulk Diez", siglas.ToLower(), email },
                    new[] { "Sara Bulk", "NO-EXISTE", Site.Unique("s") + "@pelbenex.local" },
                    new[] { "Solo", siglas, Site.Unique("s") + "@pelbenex.local" },
                    new[] { "Otro Repetido", siglas, existing.Email },
                };
                // ClosedXML cells are 1-based, hence the +1 on row and column.
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < 3; c++)
                        ws.Cell(r + 1, c + 1).SetValue(rows[r][c]);
                wb.SaveAs(ms);
                xlsx = ms.ToArray();
            }

            var b = Site.Admin().Get("MassiveUsersWindow.aspx");
            b.Upload("fileUpload1", "usuarios.xlsx", xlsx, ("btnDarDeAlta", "Dar de alta"));
            // Of the four data rows only the lower-case siglas row is created, so siglas must
            // match regardless of case. The other three are omitted with the reasons checked
            // below.
            Assert.Contains("Proceso finalizado: 1 creados, 3 omitidos, 0 errores de 4 registros.", b.Html);
            Assert.DoesNotContain("fileUpload1", b.Html);
            Assert.Contains("no encontrada", b.Html);
            Assert.Contains("Nombre incompleto", b.Html);
            Assert.Contains("Ya existe un usuario activo con este correo (" + existing.Username + ")", b.Html);
            // Splitting on a marker gives one more piece than its occurrences, so subtracting one
            // counts the omitted rows.
            Assert.Equal(3, b.Html.Split(new[] { "<strong>OMITIDO</strong>" }, StringSplitOptions.None).Length - 1);

            var user = Site.Query("SELECT Id, Firstname, Lastname, Lastname2 FROM Users WHERE Email = @p1", email).Rows[0];
            // The four-word name is spread over the first name and both last names in upper case.
            // Rejoining them must give back the whole name.
            Assert.Equal("MARIO ALBERTO BULK DIEZ", $"{user[1]} {user[2]} {user[3]}");
            // A bulk-created user gets both of these roles, listed in name order.
            Assert.Equal("CONSULTA,ESCANEAR", Id("SELECT GROUP_CONCAT(r.Name ORDER BY r.Name) FROM UserRoleXREF x JOIN Roles r ON r.Id = x.RoleId WHERE x.UserId = @p1", user[0]));
        }

        [Fact]
        public void UAsAreAddedEditedAndDeactivatedWithTheirSubordinates()
        {
            var b = Site.Admin().Get("SettingsUnidadesAdministrativas.aspx");
            // Creates a UA under the given parent (empty for a root). It then finds the UA by its
            // siglas in upper case, the form the test expects them to be stored in.
            string Add(string parent, string siglas)
            {
                b.Post((b.Name("hfEditId"), ""), (b.Name("hfParentId"), parent), (b.Name("txtNombre"), "Unidad " + siglas),
                    (b.Name("txtNombreCorto"), "Corto"), (b.Name("txtSiglas"), siglas), (b.Name("txtPosicion"), "3"), (b.Name("btnSave"), "Guardar"));
                return Id("SELECT Id FROM UnidadAdministrativa WHERE Siglas = @p1", siglas.ToUpper());
            }
            // Siglas get the suffixes r, c and n for root, child and grandchild.
            var s = Site.Unique("ua").ToUpper();
            var root = Add("", s + "r");
            var child = Add(root, s + "c");
            var grandchild = Add(child, s + "n");
            // A blank name is posted; the checks that follow read the page it returned.
            b.Post((b.Name("hfEditId"), ""), (b.Name("hfParentId"), ""), (b.Name("txtNombre"), "  "), (b.Name("txtSiglas"), "X"), (b.Name("btnSave"), "Guardar"));
            Assert.Contains($"data-id='{root}'", b.Html);
            // The hierarchy table holds one row per ancestor. For the grandchild that is the child
            // at level 1, direct, and the root at level 2, not direct, e.g. 12-1-1,10-2-0.
            Assert.Equal($"{child}-1-1,{root}-2-0", Id("SELECT GROUP_CONCAT(CONCAT(UnidadPadreId, '-', NivelJerarquico, '-', EsDirecto) ORDER BY NivelJerarquico) FROM UnidadAdministrativaJerarquia WHERE UnidadHijoId = @p1", grandchild));
            // Each row carries its ancestor ids as a comma-wrapped path, root first.
            Assert.Contains($"data-id='{grandchild}' data-parent-path=',{root},{child},'", b.Html);
            Assert.Contains($"toggleChildren({root})", b.Html);

            // The name comes back upper-cased with the apostrophe kept, while the short name is
            // stored as typed, giving D'ARTE Ren 7.
            b.Post((b.Name("hfEditId"), child), (b.Name("hfParentId"), ""), (b.Name("txtNombre"), "D'Arte"),
                (b.Name("txtNombreCorto"), "Ren"), (b.Name("txtSiglas"), s + "c"), (b.Name("txtPosicion"), "7"), (b.Name("btnSave"), "Guardar"));
            Assert.Equal("D'ARTE Ren 7", Id("SELECT CONCAT(Nombre, ' ', NombreCorto, ' ', Posicion) FROM UnidadAdministrativa WHERE Id = @p1", child));
            // In the page's script call the apostrophe is backslash-escaped and HTML-encoded.
            Assert.Contains($"openEditModal({child}, 'D\\&#39;ARTE', 'Ren'", b.Html);

            // Deactivating the child must also deactivate the grandchild and leave the root
            // active. The expected string lists root, child, grandchild, so it assumes their ids
            // rise in creation order.
            b.PostBack("Deactivate", child);
            Assert.Equal("1,0,0", Id("SELECT GROUP_CONCAT(Activo ORDER BY Id) FROM UnidadAdministrativa WHERE Id IN (@p1, @p2, @p3)", root, child, grandchild));
            Assert.DoesNotContain($"data-id='{child}'", b.Html);
        }

        [Fact]
        public void TheLogIsFilteredByDatesEventAndUser()
        {
            // Creating a tag writes a NUEVO TAG log entry by the administrator, which the filters
            // below must find or exclude.
            var b = Site.Admin().Get("SettingsBadges.aspx");
            var name = Site.Unique("TagLog");
            b.Post((b.Name("hfTagId"), ""), (b.Name("txtTagName"), name), (b.Name("btnSaveTag"), "Guardar"));
            var admin = Id("SELECT Id FROM Users WHERE Username = 'admin'");
            var other = Site.NewUser(null, "CONSULTA").Id.ToString();
            var newTag = Id("SELECT Id FROM Events WHERE Name = 'NUEVO TAG'");
            // Dates are sent as yyyy-MM-dd. The range from today to tomorrow covers the entry just
            // made.
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

            b.Get("LogReport.aspx");
            Assert.Contains($"<option value=\"{newTag}\">NUEVO TAG</option>", b.Html);
            // Posts the four filters on the log page already loaded, so each call reuses that
            // page's hidden fields.
            Browser Search(string from, string to, string ev, string user) =>
                b.Post((b.Name("txtFrom"), from), (b.Name("txtTo"), to), (b.Name("ddlEvents"), ev), (b.Name("ddlUsers"), user), (b.Name("btnSearch"), "Buscar"));

            Search(today, tomorrow, newTag, admin);
            Assert.Contains($"<td>ADMINISTRADOR PELBENEX</td><td>NUEVO TAG</td><td>{name}</td>", b.Html);
            Assert.DoesNotContain("<td>ELIMINAR TAG</td>", b.Html);
            Search(today, tomorrow, newTag, other);
            Assert.DoesNotContain($"<td>{name}</td>", b.Html);
            // An old range must return the empty message. Empty dates, event 0 and an empty user
            // apply no filter and must show the new entry.
            Search("2000-01-01", "2000-01-02", "0", "");
            Assert.Contains("No hay registros.", b.Html);
            Search("", "", "0", "");
            Assert.Contains($"<td>{name}</td>", b.Html);
        }

        [Fact]
        public void NonAdministratorsAreSentAwayFromTheSettingsPages()
        {
            // A user with only CONSULTA is sent to Logout from each settings page and to Home from
            // the log, and an anonymous visitor is sent to Login.
            var reader = Site.NewUser("ADM-SIS", "CONSULTA");
            var r = new Browser().Login(reader.Username, reader.Password);
            foreach (var page in new[] { "Settings", "SettingsBadges", "SettingsUsers", "SettingsUnidadesAdministrativas", "MassiveUsersWindow" })
                Assert.EndsWith("/Logout.aspx", r.Get(page + ".aspx").Location);
            Assert.EndsWith("/Home.aspx", r.Get("LogReport.aspx").Location);
            Assert.EndsWith("/Login.aspx", new Browser().Get("LogReport.aspx").Location);

            // An administrator of another UA has Tags and Usuarios, not UAs nor the log.
            var uaAdmin = Site.NewUser(Id("SELECT Siglas FROM UnidadAdministrativa WHERE Id = @p1", NewUA("NA")), "ADMINISTRADOR");
            var u = new Browser().Login(uaAdmin.Username, uaAdmin.Password);
            Assert.Equal(200, u.Get("Settings.aspx").Status);
            Assert.DoesNotContain("LogReport.aspx", u.Html);
            Assert.EndsWith("/Settings.aspx", u.Get("SettingsUnidadesAdministrativas.aspx").Location);
            Assert.EndsWith("/Settings.aspx", u.Get("LogReport.aspx").Location);
            Assert.Equal(200, u.Get("SettingsUsers.aspx").Status);
        }
    }
}
