namespace FlashV4.Bask {

    public partial class WebInfo {

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox key;

        protected global::System.Web.UI.WebControls.TextBox url;

        protected global::System.Web.UI.WebControls.TextBox title;

        protected global::System.Web.UI.WebControls.TextBox countjs;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
