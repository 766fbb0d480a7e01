/*
 * An empty base for Web Forms pages; it only calls the Page constructor.
 */
using System.Web;

namespace PELBENEX
{
    public class BasePageCatalog : System.Web.UI.Page
    {
        public BasePageCatalog() : base() { }
    }
}
