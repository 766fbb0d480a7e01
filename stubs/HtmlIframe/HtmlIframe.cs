// Stand-in for System.Web.UI.HtmlControls.HtmlIframe, which Mono's System.Web lacks: compiled into the
// web dll (the source type wins over the reference assembly's, warning CS0436) and registered in the
// markup of the pages that declare it; renders an <iframe> with its Src.
namespace System.Web.UI.HtmlControls
{
    public class HtmlIframe : HtmlContainerControl
    {
        public HtmlIframe() : base("iframe") { }

        public string Src
        {
            get => Attributes["src"] ?? "";
            set => Attributes["src"] = value;
        }
    }
}
