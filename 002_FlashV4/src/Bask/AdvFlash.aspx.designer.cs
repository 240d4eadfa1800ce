namespace FlashV4.Bask
{
    public partial class AdvFlash
    {
        protected global::System.Web.UI.WebControls.TextBox adv1;
    }
}
