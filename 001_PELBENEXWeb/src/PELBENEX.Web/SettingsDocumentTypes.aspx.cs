/*
 * Code-behind with an empty Page_Load, so this page runs no role check or server-side work.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PELBENEX.Web
{
    public partial class SettingsDocumentTypes : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
