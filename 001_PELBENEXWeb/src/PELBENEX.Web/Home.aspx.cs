/*
 * Home page that fills three labels from HomeBL: the document and open caja counts for the session
 * user and the overall active user count, each formatted with thousands separators.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public class Home : System.Web.UI.Page
    {
        protected Label lblOpenCajas;
        protected Label lblTotalDocuments;
        protected Label lblTotalUsers;

        public int UserId
        {
            get
            {
                // With no UserId in session, Redirect(url) ends the response, so the 0 below is
                // normally never used for the counts.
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
            var homeBL = new HomeBL();
            
            lblTotalDocuments.Text = homeBL.GetTotalDocuments(UserId).ToString("N0");
            lblOpenCajas.Text = homeBL.GetOpenCajas(UserId).ToString("N0");
            lblTotalUsers.Text = homeBL.GetTotalActiveUsers().ToString("N0");
        }
    }
}
