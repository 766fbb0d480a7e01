using System;

namespace PELBENEX.Web
{
    /// <summary>
    /// Redirects to Unidades Administrativas CRUD page.
    /// </summary>
    public partial class SettingsDepartments : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Redirect("SettingsUnidadesAdministrativas.aspx");
        }
    }
}
