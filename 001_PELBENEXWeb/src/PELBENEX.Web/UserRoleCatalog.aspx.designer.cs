namespace PELBENEX.Web
{
    public partial class UserRoleCatalog
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
