namespace PELBENEX.Web
{
    public partial class SettingsUnidadesAdministrativas
    {
        protected global::System.Web.UI.WebControls.Literal litSettingsMenu;
        protected global::System.Web.UI.WebControls.Literal litTree;
        protected global::System.Web.UI.WebControls.HiddenField hfEditId;
        protected global::System.Web.UI.WebControls.HiddenField hfParentId;
        protected global::System.Web.UI.WebControls.TextBox txtNombre;
        protected global::System.Web.UI.WebControls.TextBox txtNombreCorto;
        protected global::System.Web.UI.WebControls.TextBox txtSiglas;
        protected global::System.Web.UI.WebControls.TextBox txtPosicion;
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
