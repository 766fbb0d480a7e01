namespace PELBENEX.Web
{
    public partial class Search
    {
        protected global::System.Web.UI.WebControls.TextBox txtSearchQuery;
        protected global::System.Web.UI.WebControls.Button btnSearch;
        protected global::System.Web.UI.WebControls.CheckBox chkFilterByTag;
        protected global::System.Web.UI.WebControls.RadioButtonList rblTagSearchOptions;
        protected global::System.Web.UI.WebControls.Repeater rptSearchResults;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl previewPane;
        protected global::System.Web.UI.WebControls.LinkButton btnPrev;
        protected global::System.Web.UI.WebControls.LinkButton btnNext;
        protected global::System.Web.UI.WebControls.HiddenField hfCurrentPreviewId;
        protected global::System.Web.UI.HtmlControls.HtmlIframe previewFrame;
    }
}
