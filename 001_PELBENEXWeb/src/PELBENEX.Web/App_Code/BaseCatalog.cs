/*
 * An empty base class whose only member is a parameterless constructor.
 */
using System.Web;

namespace PELBENEX
{
    public class BaseCatalog
    {
        public BaseCatalog() { }
    }
}
