/*
 * Lets a back-office user view and rewrite three HTML fragments stored in /adv/idx1.html,
 * idx2.html and idx3.html. Page_Load runs global.CheckBask on every request, and only on the first
 * GET copies each file into the textbox with the same number. On postback the loading step is
 * skipped, so Button1_Click gets the edited text and writes it back to the files in the same
 * order. Results are reported through JsStr.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.SQLite;

using static Utility.ErrorHandler;
using Utility.FrameW;
using Utility.DB;
using Utility.Other;

namespace FlashV4.Bask
{
    /// <summary>
    ///  首页广告编辑
    /// </summary>
    public class AdvIndex : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.TextBox adv1;
        protected System.Web.UI.WebControls.TextBox adv2;
        protected System.Web.UI.WebControls.TextBox adv3;
        protected System.Web.UI.WebControls.Button Button1;
		/// <summary>
		/// Script text for the page markup, which can reach it because it is protected; it stays
		/// empty unless a load or save step sets a message through JsShow.GetShow.
		/// </summary>
		protected string JsStr = "";
        private DBDOF_SqLite dbd;
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            // Loading only when this is not a postback keeps the posted textbox values intact, so
            // Button1_Click saves what the user typed.
            if (!IsPostBack)
            {
                LoadData();
            }
        }

        private void LoadData()
        {
            try
            {
                // Reading and writing both use Encoding.Default, the system ANSI code page, so the
                // fragments round-trip only while the server's code page stays the same.
                System.IO.StreamReader sr = new System.IO.StreamReader(new System.IO.FileStream(Server.MapPath("/adv/idx1.html"), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read), System.Text.Encoding.Default);
                adv1.Text = sr.ReadToEnd();
                sr.Close();
                sr = new System.IO.StreamReader(new System.IO.FileStream(Server.MapPath("/adv/idx2.html"), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read), System.Text.Encoding.Default);
                adv2.Text = sr.ReadToEnd();
                sr.Close();
				// The files are read in order; a missing one is created empty. If one cannot be read,
				// the textboxes after it stay empty and the message says so.
				sr = new System.IO.StreamReader(new System.IO.FileStream(Server.MapPath("/adv/idx3.html"), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read), System.Text.Encoding.Default);
                adv3.Text = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception ex)
            {
                // Logs the exception and queues the read-error message for the page.
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); JsStr = JsShow.GetShow("读取数据错误."); return;
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Each writer is opened with append false, so every file is fully replaced by its
                // textbox text, and an empty textbox leaves an empty file. If one write throws,
                // files written before it keep their new text and later ones keep the old.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(Server.MapPath("/adv/idx1.html"), false, System.Text.Encoding.Default);
                sw.Write(adv1.Text);
                sw.Flush();
                sw.Close();
                sw = new System.IO.StreamWriter(Server.MapPath("/adv/idx2.html"), false, System.Text.Encoding.Default);
                sw.Write(adv2.Text);
                sw.Flush();
                sw.Close();
				sw = new System.IO.StreamWriter(Server.MapPath("/adv/idx3.html"), false, System.Text.Encoding.Default);
                sw.Write(adv3.Text);
                sw.Flush();
                sw.Close();
                JsStr = JsShow.GetShow("修改完成.");
            }
            catch (Exception ex)
            { //捕获出错信息，并保存到日志文件中
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("保存数据错误.");
            }
        }

    }
}
