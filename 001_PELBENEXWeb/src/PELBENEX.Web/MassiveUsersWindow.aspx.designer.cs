namespace PELBENEX.Web
{
    public partial class MassiveUsersWindow
    {
        protected global::System.Web.UI.WebControls.FileUpload fileUpload1;

        protected global::System.Web.UI.WebControls.Button btnDarDeAlta;

        protected global::System.Web.UI.WebControls.Panel pnlUpload;

        protected global::System.Web.UI.WebControls.Label lblStatus;

        protected global::System.Web.UI.WebControls.Literal litResults;
    }
}
