namespace FlashV4.Replay
{
    public partial class Index
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.WebControls.Repeater rp0;

        protected global::System.Web.UI.WebControls.Repeater rpreplay;
    }
}
