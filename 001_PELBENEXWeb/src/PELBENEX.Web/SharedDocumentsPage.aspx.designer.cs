namespace PELBENEX.Web
{
    public partial class SharedDocumentsPage
    {
        protected global::System.Web.UI.WebControls.Repeater rptSharedHierarchies;

        protected global::System.Web.UI.WebControls.Label lblEmptyFolders;

        protected global::System.Web.UI.WebControls.Repeater rptSharedDocuments;

        protected global::System.Web.UI.WebControls.Label lblEmpty;
    }
}
