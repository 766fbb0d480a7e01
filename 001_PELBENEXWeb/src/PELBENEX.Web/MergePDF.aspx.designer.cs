namespace PELBENEX.Web
{
    public partial class MergePDFWindow
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.WebControls.Label lblDocCount;

        protected global::System.Web.UI.WebControls.TextBox txtFilename;

        protected global::System.Web.UI.WebControls.DropDownList ddlFolder;

        protected global::System.Web.UI.WebControls.CheckBox chkDeleteOriginals;

        protected global::System.Web.UI.WebControls.Button btnMerge;

        protected global::System.Web.UI.WebControls.Label lblStatus;
    }
}
