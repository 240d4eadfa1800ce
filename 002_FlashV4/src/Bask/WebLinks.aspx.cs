/*
 * Lets an editor load the HTML fragment stored in /inc/links.html into a text box and write the
 * edited text back to that same file. Page_Load runs global.CheckBask on every request and fills
 * the box only on the first request; Button1_Click saves the box and sets JsStr to a message
 * script.
 */
using System.IO;
using System;
using System.IO.Compression;
using System.Data.SQLite;
using System.Reflection.Emit;
using System.Web;
using System.Web.UI;
using System.Security;
using System.Security.Cryptography;
using System.Text;


namespace FlashV4.Bask
{
    [Utility.Table("K_Links")]
    public class WebLinks : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.TextBox link;
        protected System.Web.UI.WebControls.Button Button1;
        /// <summary>
        /// Script that shows a status message; it stays empty until a save attempt sets it to the
        /// success or the error message.
        /// </summary>
        protected string JsStr = "";

        protected void Page_Load(object sender, System.EventArgs e)
        {
            global.CheckBask();
            // Loading only when not posted back stops the file contents from replacing the text
            // the user just submitted before Button1_Click reads it.
            if (!IsPostBack) LoadData();
        }

        //加载数据
        private void LoadData()
        {
            try
            {
                // Encoding.Default is the system ANSI code page; Button1_Click writes with the
                // same encoding so reading and saving agree.
                System.IO.StreamReader sr = new System.IO.StreamReader(Server.MapPath("/inc/links.html"), System.Text.Encoding.Default);
                link.Text = sr.ReadToEnd();
                sr.Close();
            }
            catch (System.Exception ex)
            { Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // The false argument truncates and replaces the file rather than appending to it.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(Server.MapPath("/inc/links.html"), false, System.Text.Encoding.Default);
                sw.Write(link.Text);
                sw.Flush();
                sw.Close();
                JsStr = Utility.Other.JsShow.GetShow("修改完成.");
            }
            catch (System.Exception ex)
            { Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(ex); JsStr = Utility.Other.JsShow.GetShow("保存数据错误."); }
        }
    }
}
