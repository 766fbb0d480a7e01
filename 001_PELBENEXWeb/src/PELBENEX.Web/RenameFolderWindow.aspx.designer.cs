namespace PELBENEX.Web
{
    public partial class RenameFolderWindow
    {
        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.WebControls.TextBox txtFolderName;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.Label lblStatus;
    }
}
