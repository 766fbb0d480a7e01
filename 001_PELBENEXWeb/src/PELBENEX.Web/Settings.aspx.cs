/*
 * Admin-only settings landing page: sessions without the admin role are sent to the logout page,
 * and admins get the shared settings menu rendered with an empty section key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PELBENEX.Web
{
    public partial class Settings : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The null check runs first so Contains never runs on a missing Roles entry, and the
            // return stops the menu from rendering after the redirect.
            if (Session["Roles"] == null || !(Session["Roles"] as List<string>).Contains(PELBENEX.DA.Constants.RoleADMIN))
            {
                Response.Redirect("Logout.aspx");
                return;
            }
            // Renderizar menú de settings compartido
            litSettingsMenu.Text = PELBENEX.Web.SettingsMenuHelper.RenderMenu("", (int)Session["UserId"]);
        }
    }
}
