/*
 * Builds the settings sidebar as one HTML string. It looks up the user by id and checks that
 * user's administrative unit to choose which links to include. Tags and Usuarios links are always
 * added, while Unidades Administrativas and Bitácora are added only for an AdminSistema unit.
 */
using System.Text;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public static class SettingsMenuHelper
    {
        public static string RenderMenu(string activePage, int userId)
        {
            var currentUser = UserBL.GetUserById(userId);
            // An unknown user id gives false here, so only the Tags and Usuarios links are
            // rendered.
            bool isAdminSistema = currentUser != null && UnidadAdministrativaBL.IsAdminSistema(currentUser.UnidadAdministrativaId);

            StringBuilder sb = new StringBuilder();
            sb.Append("<aside class='settings-menu'>");
            // With activePage "badges" the class becomes "settings-menu-item active"; any other
            // value, null included, leaves only the base class.
            sb.AppendFormat("<a href='SettingsBadges.aspx' class='settings-menu-item{0}'><i class='fas fa-id-badge'></i> Tags</a>",
                activePage == "badges" ? " active" : "");

            // Unidades Administrativas: solo AdminSistema
            if (isAdminSistema)
            {
                sb.AppendFormat("<a href='SettingsUnidadesAdministrativas.aspx' class='settings-menu-item{0}'><i class='fas fa-sitemap'></i> Unidades Administrativas</a>",
                    activePage == "ua" ? " active" : "");
            }

            // Usuarios: todos los admins
            sb.AppendFormat("<a href='SettingsUsers.aspx' class='settings-menu-item{0}'><i class='fas fa-users-cog'></i> Usuarios</a>",
                activePage == "users" ? " active" : "");

            // Bitacora: solo Admin Sistema
            if (isAdminSistema)
            {
                sb.AppendFormat("<a href='LogReport.aspx' class='settings-menu-item{0}'><i class='fas fa-book'></i> Bit&aacute;cora</a>",
                    activePage == "log" ? " active" : "");
            }

            sb.Append("</aside>");
            return sb.ToString();
        }
    }
}
