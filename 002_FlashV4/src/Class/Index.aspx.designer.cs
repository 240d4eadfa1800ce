namespace FlashV4.Class
{
    public partial class Index
    {
        protected global::System.Web.UI.WebControls.Repeater rplist;
    }
}
