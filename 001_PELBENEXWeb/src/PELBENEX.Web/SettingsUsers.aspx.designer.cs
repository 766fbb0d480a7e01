namespace PELBENEX.Web
{
    public partial class SettingsUsers
    {
        protected global::System.Web.UI.WebControls.Literal litSettingsMenu;
        protected global::System.Web.UI.WebControls.Literal litUsers;
        protected global::System.Web.UI.WebControls.HiddenField hfUserId;
        protected global::System.Web.UI.WebControls.TextBox txtFirstname;
        protected global::System.Web.UI.WebControls.TextBox txtLastname;
        protected global::System.Web.UI.WebControls.TextBox txtLastname2;
        protected global::System.Web.UI.WebControls.TextBox txtPhone;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.Literal litUADropdown;
        protected global::System.Web.UI.WebControls.Button btnSaveUser;
        protected global::System.Web.UI.WebControls.HiddenField hfRolesUserId;
        protected global::System.Web.UI.WebControls.Literal litRolesCheckboxes;
        protected global::System.Web.UI.WebControls.Button btnSaveRoles;
    }
}
