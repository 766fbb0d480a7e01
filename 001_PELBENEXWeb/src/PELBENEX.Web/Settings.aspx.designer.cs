namespace PELBENEX.Web
{
    public partial class Settings
    {
        protected global::System.Web.UI.WebControls.Literal litSettingsMenu;
    }
}
