namespace PELBENEX.Web
{
    public partial class LogReport
    {
        protected global::System.Web.UI.WebControls.Literal litSettingsMenu;

        protected global::System.Web.UI.WebControls.TextBox txtFrom;

        protected global::System.Web.UI.WebControls.TextBox txtTo;

        protected global::System.Web.UI.WebControls.DropDownList ddlEvents;

        protected global::System.Web.UI.WebControls.DropDownList ddlUsers;

        protected global::System.Web.UI.WebControls.Button btnSearch;

        protected global::System.Web.UI.WebControls.Literal litLogs;
    }
}
