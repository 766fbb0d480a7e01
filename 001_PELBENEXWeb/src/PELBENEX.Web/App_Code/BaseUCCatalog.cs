/*
 * An empty base for user controls; it only calls the UserControl constructor.
 */
using System.Web;

namespace PELBENEX
{
    public class BaseUCCatalog : System.Web.UI.UserControl
    {
        public BaseUCCatalog() : base() { }
    }
}
