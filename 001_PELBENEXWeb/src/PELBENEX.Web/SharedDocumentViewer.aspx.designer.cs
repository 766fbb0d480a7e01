namespace PELBENEX.Web
{
    public partial class SharedDocumentViewer
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
