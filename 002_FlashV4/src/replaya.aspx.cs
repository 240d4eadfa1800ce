/*
 * Receives a posted comment. It reads the target id, the replied-to comment id and the text from
 * the form, records the client address, its prefix up to the last dot and the browser, and inserts
 * a row into replays. When the post is a reply, the parent comment is read and a quoted fieldset
 * of it is saved as the new row's redes. The response body is a short plain-text success or
 * failure message. GetOS maps a user-agent string to an operating system label.
 */
#region
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Utility.Other;
using Utility.DB;
using System.Data.SQLite;
using System.Data;
using static Utility.ErrorHandler;
#endregion
namespace FlashV4
{
    public partial class Replaya : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                RePost();
            }
        }
        #region "提交评论"
        /// <summary>
        /// 提交评论
        /// </summary>
        private void RePost()
        {
            #region "变量"
            STR.ClearHtml(Request.Form["code"]);
            // The text is URL-decoded before STR.ClearHtml, so encoded markup is decoded first and
            // then handed to the cleaner.
            string des = STR.ClearHtml(Server.UrlDecode(Request.Form["des"]));
            string reId = STR.ClearHtml(Request.Form["reid"]);
            string id = Request.Form["id"];
            string ip = Request.UserHostAddress;
            string ipc = "";
            // Without a target id, nothing is stored and nothing is written.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            if (ip.LastIndexOf(".") != -1)
                ipc = ip.Substring(0, ip.LastIndexOf(".")) + ".*";
            // Browser name and version are joined with no separator.
            string ie = Request.Browser.Browser + Request.Browser.Version;
            #endregion
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(global.DataConnStr))
                {
                    if (SQLiteHelper.usePwd)
                        conn.SetPassword(SQLiteHelper.dbpwd);

                    string newid; string sql;
                    newid = global.GenID(conn, "replays", "id", 0).ToString();
                    // datetime('now') stamps the row with the database's UTC time.
                    sql = "insert into replays(id,pid,reid,des,ip,ip1,ie,dtime) values(@id,@pid,@reid,@des,@ip,@ip1,@ie,datetime('now'))";
                    SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, sql, new SQLiteParameter[]
                        {
                            new SQLiteParameter("@id", newid),
                            new SQLiteParameter("@pid", id),
                            new SQLiteParameter("@reid", reId),
                            new SQLiteParameter("@des", des),
                            new SQLiteParameter("@ip", ip),
                            new SQLiteParameter("@ip1", ipc),
                            new SQLiteParameter("@ie", ie)
                        });


                    //对评论回复可显示
                    if (reId != "0")
                    {
                        // 获取对应用户评论名称
                        DataTable tb = SQLiteHelper.ExecuteDataTable(conn, CommandType.Text, "select * from replays where id=@reid",
                                                                     new SQLiteParameter[] { new SQLiteParameter("@reid", reId) });
                        // The quote is built only when the parent comment exists.
                        if (tb != null && tb.Rows.Count > 0)
                        {
                            DataRow dtr = tb.Rows[0];
                            // The legend names the parent's author, or 网友 when uid is "0". Putting
                            // the parent's own redes before its des nests the quotes, so a reply
                            // to a reply shows the whole chain.
                            string redes = @"<fieldset><legend>";
                            if (dtr["uid"].ToString() == "0")
                                redes += " 网友 ";
                            else
                                redes += dtr["uid"].ToString();
                            redes += " 发表于 " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", dtr["dtime"]) + "</legend>";
                            redes += dtr["redes"].ToString() + dtr["des"] + "</fieldset>";
                            // The quote is stored on the new row, not on the parent.
                            SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "update replays set redes=@redes where id=@id",
                                                         new SQLiteParameter[]
                                                             {
                                                                 new SQLiteParameter("@redes", redes),
                                                                 new SQLiteParameter("@id", newid)
                                                             });
                        }
                    }
                }
                // Written only after the insert and any quote update finish without an exception.
                Response.Write("评论成功！");

            }
            catch (Exception ex)
            {
                ErrTarget.SaveExceptionToLog(ex);
                Response.Write("评论失败！");
            }
        }
        #endregion
        /// <summary>
        /// 获取系统编号
        /// </summary>
        private string GenId(SQLiteConnection conn, string table, string col)
        {
            // Next id as the column's maximum plus one.
            return (SQLiteHelper.ExecuteScalar(conn,CommandType.Text,"select max(" + col + ")+1 from " + table)).ToString();
        }
        /// <summary>
        /// 操作系统
        /// </summary>
        /// <param name="userAgent"></param>
        /// <returns></returns>
        private string GetOS(string userAgent)
        {
            // Checks run in order with case-sensitive Contains, so NT 5.2 and NT 5.1 are tested
            // before the broader NT 5, and only a lower-case "windows 98" matches. The first hit
            // wins; otherwise the result is 未知.
            string os = "未知";
            if (userAgent.Contains("NT 6.1"))
            { os = "Windows 7/Server 2008 R2"; }
            else if (userAgent.Contains("NT 6.0"))
            { os = "Windows Vista/Server 2008"; }
            else if (userAgent.Contains("NT 5.2"))
            { os = "Windows Server 2003"; }
            else if (userAgent.Contains("NT 5.1"))
            { os = "Windows XP"; }
            else if (userAgent.Contains("NT 5"))
            { os = "Windows 2000"; }
            else if (userAgent.Contains("windows 98"))
            { os = "Windows 98"; }
            else if (userAgent.Contains("Mac"))
            { os = "Mac"; }
            else if (userAgent.Contains("Unix"))
            { os = "UNIX"; }
            else if (userAgent.Contains("Linux"))
            { os = "Linux"; }
            else if (userAgent.Contains("SunOS"))
            { os = "SunOS"; }
            else if (userAgent.Contains("wap "))
            { os = "手机 Wap"; }
            return os;
        }
    }
}
