/*
 * Admin page for editing the HTML snippet stored in /adv/adv_flash.html. Every request first
 * passes global.CheckBask. The first request reads the file into the adv1 text box, and
 * Button1_Click writes the box's text back over the file. Both steps log exceptions through
 * ErrTarget, and the save handler reports its outcome through JsStr.
 */
#region 引用
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using Utility.DB;
using static Utility.ErrorHandler;
using Utility.Other;
using Utility;
#endregion
namespace FlashV4.Bask
{
    [TableAttribute("site_info")]
    public partial class AdvFlash : System.Web.UI.Page
    {
        #region "变量"
        /// <summary>
        /// Script text from JsShow.GetShow; it stays empty except after the save handler runs.
        /// </summary>
        protected string JsStr = "";
        #endregion
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            // Skipping the reload on postback keeps the user's edited text in adv1, because
            // Page_Load runs before Button1_Click reads it.
            if (!IsPostBack)
            {
                LoadData();
            }
        }

        #region "加载数据"
        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Encoding.Default is also used when saving, so the file is read and written in
                // the same encoding.
                StreamReader sr = new StreamReader(Server.MapPath("/adv/adv_flash.html"), System.Text.Encoding.Default);
                adv1.Text = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception ex)
            {
                ErrTarget.SaveExceptionToLog(ex);
            }
        }
        #endregion

        #region "修改数据"
        /// <summary>
        /// 保存数据
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // The false argument overwrites the whole file instead of appending to it.
                StreamWriter sw = new StreamWriter(Server.MapPath("/adv/adv_flash.html"), false, System.Text.Encoding.Default);
                sw.Write(adv1.Text);
                sw.Flush();
                sw.Close();
                JsStr = JsShow.GetShow("修改完成.");
            }
            catch (Exception ex)
            {
                ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("保存数据错误.");
            }
        }

        #endregion
    }
}
