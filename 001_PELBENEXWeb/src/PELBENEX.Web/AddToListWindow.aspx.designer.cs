namespace PELBENEX.Web
{
    public partial class AddToListWindow
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.WebControls.Panel pnlMain;

        protected global::System.Web.UI.WebControls.Label lblMessage;

        protected global::System.Web.UI.WebControls.DropDownList ddlUserLists;

        protected global::System.Web.UI.WebControls.Button btnAddToList;

        protected global::System.Web.UI.WebControls.TextBox txtNewListName;

        protected global::System.Web.UI.WebControls.TextBox txtNewListDescription;

        protected global::System.Web.UI.WebControls.Button btnCreateAndAdd;

        protected global::System.Web.UI.WebControls.Panel sectionCurrentLists;

        protected global::System.Web.UI.WebControls.Repeater rptCurrentLists;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl pNoLists;
    }
}
