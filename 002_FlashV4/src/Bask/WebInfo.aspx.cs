/*
 * Edits the two shared page fragments /inc/head.html and /inc/top.html. After global.CheckBask,
 * the first GET fills the head and top textboxes from those files, head first. A postback skips
 * loading, so Button1_Click can write the edited text back in the same order, overwriting each
 * file.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data.SQLite;
using Utility;
using Utility.FrameW;
using Utility.DB;
using Utility.Other;
using static Utility.ErrorHandler;

namespace FlashV4.Bask
{
    /// <summary>
    ///  编辑站点信息
    /// </summary>
    [Table("site_info")]
    public class WebInfo1 : System.Web.UI.Page
    {
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.TextBox top;
        protected System.Web.UI.WebControls.TextBox head;
        protected System.Web.UI.WebControls.Button Button1;
        protected string JsStr = "";
        private DBDOF_SqLite dbd;

        protected void Page_Load(object sender, EventArgs e)
        {
            global.CheckBask();
            if (!IsPostBack){LoadData();} 
        }
        /// <summary>
        ///  加载数据
        /// </summary>
        private void LoadData()
        {
            try
            {  
                // This StreamReader constructor opens only an existing file. If head.html is
                // missing, the exception leaves both textboxes empty because top.html is never
                // read, and the failure is only logged, with no message set in JsStr.
                System.IO.StreamReader sr = new System.IO.StreamReader(Server.MapPath("/inc/head.html"), System.Text.Encoding.Default);
                head.Text = sr.ReadToEnd();
                 sr.Close();
                 sr = new System.IO.StreamReader(Server.MapPath("/inc/top.html"), System.Text.Encoding.Default);
                top.Text = sr.ReadToEnd();
                sr.Close();

            }
            catch (Exception ex)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); return;
            }
        }

         
         
        /// <summary>
        ///  保存资料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Files are overwritten head first and then top, using Encoding.Default like the
                // reader. If the first write throws, top.html keeps its old content and the
                // save-error message is set.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(Server.MapPath("/inc/head.html"), false, System.Text.Encoding.Default);
                sw.Write(head.Text);
                sw.Flush();
                sw.Close();
                sw = new System.IO.StreamWriter(Server.MapPath("/inc/top.html"), false, System.Text.Encoding.Default);
                sw.Write(top.Text);
                sw.Flush();
                sw.Close();
                // Reached only when both files were written without an exception.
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
