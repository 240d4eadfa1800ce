/*
 * Admin entry page: global.CheckMan runs first, then every request is redirected to Console.html.
 */
using System;
using System.Web;
using System.Web.UI;

namespace FlashV4.Bask
{
    /// <summary>
    /// 后台首页.
    /// </summary>
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckMan();
            Response.Redirect("Console.html");
        }
    }
}
