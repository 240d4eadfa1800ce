namespace FlashV4.Bask
{
    public partial class FlistADM
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox id;

        protected global::System.Web.UI.WebControls.DropDownList kid;

        protected global::System.Web.UI.WebControls.TextBox name;

        protected global::System.Web.UI.WebControls.TextBox ubb;

        protected global::System.Web.UI.WebControls.TextBox url;

        protected global::System.Web.UI.WebControls.TextBox url1;

        protected global::System.Web.UI.WebControls.TextBox dtime;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
