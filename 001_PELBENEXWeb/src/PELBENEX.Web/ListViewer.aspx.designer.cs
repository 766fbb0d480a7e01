namespace PELBENEX.Web
{
    public partial class ListViewer
    {
        protected global::System.Web.UI.WebControls.Repeater rptLists;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl previewPane;

        protected global::System.Web.UI.HtmlControls.HtmlIframe previewFrame;

        protected global::System.Web.UI.WebControls.Label lblPreviewDocName;
    }
}
