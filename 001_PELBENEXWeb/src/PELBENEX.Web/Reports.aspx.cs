/*
 * Reports page whose Page_Load is empty, so its code-behind does no work.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public class Reports : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
