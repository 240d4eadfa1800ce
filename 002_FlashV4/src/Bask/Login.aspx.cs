/*
 * Handles the admin sign-in form. The button handler trims and strips HTML from the three text
 * boxes, then checks them in order: user name, password, and the captcha held in Session["code"].
 * Only after those pass does it open the SQLite database. There it refuses an IP that
 * global.CheckIpLock reports as locked, then compares the user name and the upper-cased SHA hash
 * of the password against the admin table, recording a per-IP failure on a mismatch. On success it
 * sets Session["admin"], clears the IP's error record, bumps the login counter and sets JsStr to
 * script that alerts and redirects to Console.html.
 */
using Utility.DB;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.Net.Sockets;
using System.Net.Mail;
using Utility.Other;

namespace FlashV4.Bask
{
    public class Login : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected TextBox uname;
        protected TextBox pwd;
        protected TextBox code;
        protected CheckBox rememberme;
        protected Button Button1;

        /// <summary>
        /// Script text built by JsShow for the page markup to emit; it stays empty when no button
        /// was handled.
        /// </summary>
        protected string JsStr = "";
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            string u = Utility.Other.STR.ClearHtml(this.uname.Text.Trim());   //文本转化
            string p = Utility.Other.STR.ClearHtml(this.pwd.Text.Trim());
            // Lower-cased so the captcha can be compared with Session["code"] by plain string
            // inequality; a missing session value also fails the check.
            string vcode = Utility.Other.STR.ClearHtml(this.code.Text.Trim()).ToLower();
            if (string.IsNullOrEmpty(u))
            {
                JsStr = JsShow.GetShow("请输入用户名！");
                return;
            }
            if (string.IsNullOrEmpty(p))
            {
                JsStr = JsShow.GetShow("请输入密码！");
                return;
            }

            if (Session["code"] == null || vcode != Session["code"].ToString())
            {
                JsStr = JsShow.GetShow("验证码错误！");
                return;
            }
            try
            {
                string ip = Request.UserHostAddress;
                // The admin table stores this upper-cased hash, so anything writing passwords must
                // hash the same way, as UAdmin does.
                p = global.SHA(p).ToUpper();

                using (SQLiteConnection conn = new SQLiteConnection(global.DBConnStr))
                { 
                    if (SQLiteHelper.usePwd) { conn.SetPassword(SQLiteHelper.dbpwd); }
                    if (global.CheckIpLock(conn, ip))
                    {
                        JsStr = JsShow.GetShow("此IP已锁定，请等待一天！");
                        return;
                    }

                    // The count comes back as text; "0" means no row matched both name and hash,
                    // so the IP gets one more error recorded before the page returns.
                    if (SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(*) from admin where username=@u and password=@p",
                        new SQLiteParameter("@u", u), new SQLiteParameter("@p", p)).ToString() == "0")
                    {
                        global.AddLoginError(conn, ip);
                        JsStr = JsShow.GetShow("账户或者密码错误！");
                        return;
                    }
                    Session["admin"] = u;
                    global.ClearIpError(conn, ip);

                    SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "update admin set lgtimes=lgtimes+1,lastip=@ip,lasttime=datetime('now') where username=@u",
                        new SQLiteParameter("@ip", ip), new SQLiteParameter("@u", u));
                    JsStr = JsShow.GetShow("登录成功");
                    JsStr += JsShow.GetRun("location.href='Console.html';");
                }
            }
            catch (Exception err)
            {
                Utility.ErrorHandler.ErrTarget.SaveExceptionToLog(err);
                JsStr = JsShow.GetShow("登录失败.202");
            }
        }
    }
}
