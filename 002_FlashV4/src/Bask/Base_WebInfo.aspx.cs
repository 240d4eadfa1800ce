/*
 * Edits the single site_info row with id=1 from an admin page. Page_Load first calls CheckBask,
 * and on the initial request LoadData reads that row through DBDOF_SqLite, which is given form1
 * and this page's type (whose TableAttribute names site_info). Button1_Click saves the row the
 * same way and then runs ChgFoot to rebuild foot.html. Any failure is logged, and a message for
 * the browser is put in JsStr.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Utility;
using Utility.FrameW;
using System.Data.SqlClient;
using System.Data.SQLite;
using static Utility.ErrorHandler;
using Utility.Other;
using Utility.DB;
using System.IO;
using System.Text;

namespace FlashV4.Bask {
    [TableAttribute("site_info")]
    public partial class WebInfo : System.Web.UI.Page {
        /// <summary>
        /// Script built by JsShow.GetShow to tell the user the outcome; it stays empty when there
        /// is nothing to report.
        /// </summary>
        protected string JsStr = "";
        /// <summary>
        /// Created on demand in each handler, because every request gets a new page instance with
        /// this field set to null.
        /// </summary>
        private DBDOF_SqLite dbd;

        protected void Page_Load(object sender, EventArgs e) {
            @global.CheckBask();
            // The read runs only on the first request; postbacks go to Button1_Click instead.
            if (!IsPostBack) {
                this.LoadData();
            }
        }

        private void LoadData() {
            if (this.dbd == null)
                this.dbd = new DBDOF_SqLite(this.form1, GetType(), @global.DBConnStr);
            try {
                this.dbd.Read("id=1");
            } catch (Exception ex) {
                ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("操作出错.");
            }
        }

        protected void Button1_Click(object sender, EventArgs e) {
            if (this.dbd == null)
                this.dbd = new DBDOF_SqLite(this.form1, GetType(), @global.DBConnStr);
            try {
                this.dbd.Save("id=1");
                // Runs only after Save succeeds. If it throws, the catch shows the error message
                // even though the row is already saved.
                ChgFoot();
                JsStr = JsShow.GetShow("修改完成.");
            } catch (Exception ex) {
                ErrTarget.SaveExceptionToLog(ex);
                JsStr = JsShow.GetShow("操作出错.");
            }
        }

        private void ChgFoot() {
            try {
                // Reads the whole foot.inc template, puts the countjs text in place of "$countjs",
                // and overwrites foot.html (append is false). The exception is logged and rethrown
                // so Button1_Click can report it.
                StreamReader sr = new StreamReader(Server.MapPath("/inc/foot.inc"), Encoding.Default);
                string footinc = sr.ReadToEnd();
                sr.Close();
                footinc = footinc.Replace("$countjs", countjs.Text);
                StreamWriter sw = new StreamWriter(Server.MapPath("/inc/foot.html"), false, Encoding.Default);
                sw.Write(footinc);
                sw.Flush();
                sw.Close();
            } catch (Exception ex) {
                ErrTarget.SaveExceptionToLog(ex);
                throw;
            }

        }
    }
}
