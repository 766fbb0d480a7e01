/*
 * On first load, fills the master page navbar from session data. It shows the user's full name,
 * the short name of their administrative unit and their roles, and shows the settings link only
 * when the roles include the admin role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PELBENEX.Web
{
    public partial class Site1 : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Mostrar nombre de usuario en el navbar
                if (Session["User"] != null)
                {
                    var currentUser = (PELBENEX.DA.Users)Session["User"];
                    lblUserName.Text = currentUser.FullName;

                    // Obtener nombre de UA
                    if (currentUser.UnidadAdministrativaId.HasValue)
                    {
                        // If the unit id has no match, the label keeps whatever text the markup
                        // gives it.
                        var ua = PELBENEX.BL.UnidadAdministrativaBL.GetById(currentUser.UnidadAdministrativaId.Value);
                        if (ua != null)
                        {
                            lblUserUA.Text = ua.NombreCorto;
                        }
                    }
                }

                // Without a Roles entry, the role label and the settings link keep their markup
                // defaults.
                if (Session["Roles"] != null)
                {
                    var roles = (List<string>)Session["Roles"];
                    // Two roles "A" and "B" are shown as "A, B".
                    lblUserRole.Text = string.Join(", ", roles);
                    // Mostrar boton de configuracion solo a admins
                    lnkSettings.Visible = roles.Contains(PELBENEX.DA.Constants.RoleADMIN);
                }
            }
        }
    }
}
