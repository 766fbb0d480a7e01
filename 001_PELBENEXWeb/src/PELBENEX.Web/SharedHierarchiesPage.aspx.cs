/*
 * Lists the hierarchies shared with the session's user: on first load it fetches them through
 * ShareBL, binds them to the repeater and shows the empty label only when none come back.
 */
using PELBENEX.BL;
using PELBENEX.DA;
using System;

namespace PELBENEX.Web
{
    public class SharedHierarchiesPage : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Repeater rptSharedHierarchies;
        protected System.Web.UI.WebControls.Label lblEmpty;

        private ShareBL _shareBL = new ShareBL();

        public int UserId
        {
            get
            {
                // With no session user, this sends the browser to the login page and returns 0 as
                // a sentinel.
                if (Session["UserId"] == null)
                {
                    Response.Redirect("Login.aspx");
                    return 0;
                }
                return (int)Session["UserId"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Zero means there is no session user, so nothing is queried or bound.
            if (UserId == 0) return;
            if (!IsPostBack)
            {
                var list = _shareBL.GetHierarchiesSharedWithUser(UserId);
                rptSharedHierarchies.DataSource = list;
                rptSharedHierarchies.DataBind();
                lblEmpty.Visible = list.Count == 0;
            }
        }
    }
}
