namespace FlashV4.Bask
{
    public partial class AdvClass
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Button Button2;

        protected global::System.Web.UI.WebControls.TextBox adv1;

        protected global::System.Web.UI.WebControls.TextBox adv2;

        protected global::System.Web.UI.WebControls.TextBox adv3;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
