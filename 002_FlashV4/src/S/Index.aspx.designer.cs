namespace FlashV4.S
{
    public partial class Index
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.WebControls.Repeater rplist;
    }
}
