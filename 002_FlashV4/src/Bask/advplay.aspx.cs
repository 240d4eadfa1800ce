/*
 * Edits the single play-page fragment /adv/adv_play.html through the adv1 textbox. Page_Load runs
 * global.CheckBask and fills the textbox on the first GET only. On postback it leaves the posted
 * text in place, so Button1_Click can overwrite the file with it and report the result through
 * JsStr.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.SQLite;
using Utility;
using Utility.Other;
using static Utility.ErrorHandler;
using Utility.FrameW;
using Utility.DB;


namespace FlashV4.Bask
{
    /// <summary>
    ///  播放页广告编辑
    /// </summary>
    [Table("site_info")]
    public class AdvPlay : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.TextBox adv1;
        protected System.Web.UI.WebControls.Button Button1;
        protected string JsStr = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            if (!IsPostBack)
            {
                LoadData();
            }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The file must already exist. If it is missing or unreadable, the exception is
                // logged and the textbox stays empty, and unlike a failed save no message is set.
                System.IO.StreamReader sr = new System.IO.StreamReader(Server.MapPath("/adv/adv_play.html"), System.Text.Encoding.Default);
                adv1.Text = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception ex)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); return;
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Append false replaces the whole file with the textbox text, so an empty textbox
                // produces an empty file; the file is read back with the same Encoding.Default.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(Server.MapPath("/adv/adv_play.html"), false, System.Text.Encoding.Default);
                sw.Write(adv1.Text);
                sw.Flush(); sw.Close();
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
