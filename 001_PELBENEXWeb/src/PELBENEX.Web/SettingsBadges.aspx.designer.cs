namespace PELBENEX.Web
{
    public partial class SettingsBadges
    {
        protected global::System.Web.UI.WebControls.Literal litSettingsMenu;

        protected global::System.Web.UI.WebControls.Literal litTags;

        protected global::System.Web.UI.WebControls.HiddenField hfTagId;

        protected global::System.Web.UI.WebControls.TextBox txtTagName;

        protected global::System.Web.UI.WebControls.Button btnSaveTag;
    }
}
