/*
 * Empties and ends the session, then redirects to the login page.
 */
using System;

namespace PELBENEX.Web
{
    public class Logout : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Session.Clear();
            Session.Abandon();
            Response.Redirect("Login.aspx", true);
        }
    }
}
