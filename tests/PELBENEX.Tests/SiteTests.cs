/*
 * End-to-end tests that drive the site through a Browser helper, seeding their own records through
 * the BL classes and Site helpers before logging in and checking the rendered pages.
 */
using System;
using PELBENEX.BL;
using Xunit;

namespace PELBENEX.Tests
{
    public class SiteTests
    {
        [Fact]
        public void AUserLogsInAndHomeShowsTheirCounts()
        {
            var ua = UnidadAdministrativaBL.AddUnidad("Archivo Histórico", "Archivo", Site.Unique("AH"), 1, null);
            var user = Site.NewUser(ua.Siglas, "CONSULTA");
            var caja = new HierarchyBL().AddHierarchy("Caja 1", 1, null, user.Id);
            new DocumentBL().AddDocument(caja.Id, Guid.NewGuid().ToString(), user.Id, 1, "Doc");

            // The password is written straight into the user's row so the login below can use a
            // known value.
            Site.Query("UPDATE Users SET Password = @p1 WHERE Id = @p2", "GR&#7vTy", user.Id);
            var browser = new Browser().Login(user.Username, "GR&#7vTy");
            // A 302 pointing at Home.aspx marks a successful login.
            Assert.Equal(302, browser.Status);
            Assert.EndsWith("/Home.aspx", browser.Location);
            var home = browser.Get("Home.aspx").Html;
            // The expected 1s match the single hierarchy and document created above for this user.
            Assert.Contains("lblOpenCajas\">1<", home);
            Assert.Contains("lblTotalDocuments\">1<", home);
            // The user total is read from the database at run time because other tests, like the
            // one below, add users.
            Assert.Contains("lblTotalUsers\">" + Site.Scalar("SELECT COUNT(*) FROM Users WHERE ActiveFlag = 1") + "<", home);
            Assert.Contains(user.FullName, home);
            Assert.Contains("Archivo<", home);
            Assert.Contains("CONSULTA<", home);
        }

        [Fact]
        public void WrongPasswordsAndUsersWithoutRolesAreTurnedAway()
        {
            var browser = new Browser().Login("admin", "incorrecta");
            // A failed login re-renders the login page with status 200 instead of redirecting.
            Assert.Equal(200, browser.Status);
            Assert.Contains("Credenciales incorrectas.", browser.Html);

            // Unlike the call above, this passes only the unit siglas and no role name.
            var user = Site.NewUser("ADM-SIS");
            browser = new Browser().Login(user.Username, user.Password);
            Assert.Contains("Contacte al administrador con su usuario.", browser.Html);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            var browser = Site.Admin();
            Assert.Equal(200, browser.Get("Home.aspx").Status);
            browser.Get("Logout.aspx");
            Assert.EndsWith("Login.aspx", browser.Location);
            // After logout, Home.aspx must redirect back to Login.aspx, showing the session no
            // longer authorizes.
            browser.Get("Home.aspx");
            Assert.Equal(302, browser.Status);
            Assert.EndsWith("Login.aspx", browser.Location);
        }
    }
}
