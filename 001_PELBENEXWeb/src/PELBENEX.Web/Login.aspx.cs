/*
 * Login page that checks the typed user name and password with UserBL and refuses users with no
 * roles. On success it logs the entry, stores the user, credentials and role lists in session, and
 * redirects to Home.aspx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PELBENEX.BL;
using PELBENEX.DA;

namespace PELBENEX.Web
{
    public class Login : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected TextBox txtUserName;
        protected TextBox txtPassword;
        protected Button btnLogin;
        protected Label lblMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                txtUserName.Focus();
            }
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            // Each click clears the message and resets it to blue; every failure path below
            // switches it to red.
            lblMessage.Text = "";
            lblMessage.ForeColor = System.Drawing.Color.RoyalBlue;
            bool isValidCredentials = UserBL.AuthenticateUser(txtUserName.Text, txtPassword.Text);
            
            if (isValidCredentials)
            {
                // The user is read again by the typed name because AuthenticateUser only returns a
                // bool.
                Users user = UserBL.GetUserByUserName(txtUserName.Text);
                List<string> roles = UserBL.GetRolesByUserId(user.Id);

                /////////////////////////////////////////////
                // Validamos si tiene roles
                /////////////////////////////////////////////
                if (roles.Count() == 0)
                {
                    lblMessage.Text = "Contacte al administrador con su usuario.";
                    lblMessage.ForeColor = System.Drawing.Color.IndianRed;
                    return;
                }

                // UserId stored next is what Home.UserId reads back and casts to int.
                LogBL.AddLog("INGRESO AL SISTEMA", user.Id, user.Id, user.FullName);
                // Permitimos el ingreso
                Session.Add("UserId", user.Id);
                Session.Add("UserName", txtUserName.Text);
                Session.Add("Password", txtPassword.Text);
                Session.Add("UserObject", user);
                // The same user object is stored under both UserObject and User, as the roles list
                // is under LstRoles and Roles.
                Session["User"] = user;

                Session["LstRoles"] = roles;
                Session["Roles"] = roles;
                Session["RolesA"] = UserBL.GetRoleAbbreviationsByUserId(user.Id);
                // Passing true ends the response here, so nothing after the redirect runs.
                Response.Redirect("Home.aspx", true);
            }
            else
            {
                lblMessage.Text = "Credenciales incorrectas.";
                lblMessage.ForeColor = System.Drawing.Color.IndianRed;
            }
        }
    }
}
