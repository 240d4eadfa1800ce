/*
 * Admin page that edits three advertisement HTML fragments kept as the files /adv/cls1.html to
 * cls3.html. global.CheckBask runs on every request. The first GET copies each file into the text
 * boxes adv1 to adv3, and Button1 writes the boxes back over the files. JsStr receives a message
 * script from JsShow.GetShow after a failed load or after a save.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Utility;
using Utility.Other;
using Utility.DB;
using Utility.FrameW;
namespace FlashV4.Bask
{
    /// <summary>
    /// 广告管理
    /// </summary>
    public partial class AdvClass : System.Web.UI.Page
    {
        private DBDOF_SqLite dbd;
        protected string JsStr = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            // Loading only on the first GET keeps the edited text in the boxes on postback, so
            // Button1 saves what was typed rather than the file contents.
            if (!IsPostBack)
            {
                LoadData();
            }
        }
        /// <summary>
        /// 加载相关广告.
        /// </summary>
        private void LoadData()
        {
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(new System.IO.FileStream(Server.MapPath(@"/adv/cls1.html"), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read), System.Text.Encoding.Default);
                adv1.Text = sr.ReadToEnd();
                sr.Close();
                sr = new System.IO.StreamReader(new System.IO.FileStream(Server.MapPath(@"/adv/cls2.html"), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read), System.Text.Encoding.Default);
                adv2.Text = sr.ReadToEnd();
                sr.Close();
                sr = new System.IO.StreamReader(new System.IO.FileStream(Server.MapPath(@"/adv/cls3.html"), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read), System.Text.Encoding.Default);
                adv3.Text = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception ec)
            {
                // A missing file is created empty and read as such; a file that cannot be read
                // stops the loading, leaving later boxes empty, and the message says so.
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ec);
                JsStr = JsShow.GetShow("读取数据错误.");
            }
        }
        /// <summary>
        /// 保存数据.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // The files are written one after another, each closed before the next opens. If a
                // later write fails, earlier files keep their new content and the error message is
                // shown.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(Server.MapPath(@"/adv/cls1.html"), false, System.Text.Encoding.Default);
                sw.Write(adv1.Text);
                sw.Flush();
                sw.Close();

                sw = new System.IO.StreamWriter(Server.MapPath(@"/adv/cls2.html"), false, System.Text.Encoding.Default);
                sw.Write(adv2.Text);
                sw.Flush();
                sw.Close();

                sw = new System.IO.StreamWriter(Server.MapPath(@"/adv/cls3.html"), false, System.Text.Encoding.Default);
                sw.Write(adv3.Text);
                sw.Flush();
                sw.Close();

                // The completion message is set only after all three files have been closed.
                this.JsStr = JsShow.GetShow("修改完成.");
            }
            catch (Exception ec)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ec);
                JsStr = JsShow.GetShow("保存数据错误.");
            }
        }
    }
}
