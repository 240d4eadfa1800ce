/*
 * Static helpers shared by the site's pages. Settings are read from appSettings on each access,
 * and SQLite connection strings are built from the mapped "db" and "data" paths. It gates sessions
 * for login and admin, generates IDs, builds pager and meta-tag HTML, caches the site title per
 * session with a host check that sets the shared key flag, and tracks login failures per IP per
 * day in Sys_Ip_Error. Most members use HttpContext.Current, so they work only during a request.
 * The IP methods use DateTime.Now.DayOfYear as the day stamp.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SQLite;
using Utility.DB;
using System.Text;
using FlashV4.Bask;
using Utility.Encryption;

namespace FlashV4 {
    public class @global {
        public static string Version = "4.1.1";
        private static string _appPath;
        /// <summary>
        /// Static, so a single value is shared by every session; GetMappInfo sets it.
        /// </summary>
        public static bool key = false;

        public static string AppPath {
            get {
                // Computed on the first access and then kept for the life of the process. For
                // example, "/site" becomes "/site/", and "/" stays as it is.
                if (String.IsNullOrEmpty(_appPath)) {
                    _appPath = HttpContext.Current.Request.ApplicationPath;
                    if (!_appPath.EndsWith("/"))
                        _appPath += "/";
                }
                return _appPath;
            }
        }

        public static string Sign {
            get { return System.Configuration.ConfigurationManager.AppSettings["signature"]; }
        }

        public static string Author {
            get { return System.Configuration.ConfigurationManager.AppSettings["author"]; }
        }

        public static string CookName {
            get { return System.Configuration.ConfigurationManager.AppSettings["cook"]; }
        }

        public static string DoMain {
            get { return System.Configuration.ConfigurationManager.AppSettings["domain"]; }
        }

        public static string Sys {
            get { return System.Configuration.ConfigurationManager.AppSettings["sys"]; }
        }

        public static string ServiceKey {
            get { return System.Configuration.ConfigurationManager.AppSettings["servicekey"]; }
        }

        public static string IpErrCount {
            get { return System.Configuration.ConfigurationManager.AppSettings["IpErrCount"]; }
        }

        public static string Md5(string ins) {
            return Encryption.HashPassword(ins, "md5");
        }

        public static string SHA(string ins) {
            return Encryption.HashPassword(ins, "sha1");
        }

        private static string DB {
            get {
                // Maps the relative path in the "db" setting to a physical file; DBConnStr uses
                // it.
                return HttpContext.Current.Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["db"]);
            }
        }

        private static string Data {
            get {
                return HttpContext.Current.Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["data"]);
            }
        }

        public static string DBConnStr {
            get {
                return "provider=System.Data.SQLite;data source=" + DB;
            }
        }

        public static string DataConnStr {
            get {
                return "provider=System.Data.SQLite;data source=" + Data;
            }
        }

        /// <summary>
        /// 非登录不进入admin目录
        /// </summary>
        internal static void CheckLogin() {
            // With no "act" in the session, debug mode fills in a test user, and otherwise the
            // browser is sent to the login page with the current URL encoded as the url parameter.
            // The "test" setting must be present, because Equals is called on it directly.
            if (HttpContext.Current.Session["act"] == null) {
                if (System.Configuration.ConfigurationManager.AppSettings["test"].Equals("debug")) {
                    HttpContext.Current.Session["act"] = "testuser";
                    HttpContext.Current.Session["lvl"] = "1";
                    HttpContext.Current.Session["gid"] = "1";
                    HttpContext.Current.Session["nick"] = "测试用户";
                } else {
                    HttpContext.Current.Response.Redirect("/login.aspx?url=" + HttpUtility.UrlEncode(HttpContext.Current.Request.Url.ToString()));
                }
            }
        }

        /// <summary>
        /// 非登录不进入数据管理界面
        /// </summary>
        public static void CheckBask() {
            // Uses the "admin" session key instead of "act". The redirect is relative, so
            // "login.aspx" resolves against the folder of the current page.
            if (HttpContext.Current.Session["admin"] == null) {
                if (System.Configuration.ConfigurationManager.AppSettings["test"].Equals("debug")) {
                    HttpContext.Current.Session["admin"] = System.Configuration.ConfigurationManager.AppSettings["admin"];
                } else {
                    HttpContext.Current.Response.Redirect("login.aspx");
                }
            }
        }

        internal static void CheckMan() {
            // Same gate as CheckBask but with no debug bypass.
            if (HttpContext.Current.Session["admin"] == null) {
                HttpContext.Current.Response.Redirect("login.aspx");
            }
        }

        internal static string Host {
            get {
                // Lowercased so the comparison in GetMappInfo does not depend on case.
                return HttpContext.Current.Request.Url.Host.ToLower();
            }
        }

        /// <summary>
        /// 产生新的ID
        /// </summary>
        public static int GenID(SQLiteConnection conn, string tblname, string pkey, int seed) {
            // max+1 comes back NULL when the table is empty, and only then is seed used. With seed
            // 100, an empty table gives 101; with a max of 7, the result is 8 whatever the seed.
            object i = SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select max(" + pkey + ")+1 from " + tblname);
            if (i == null || i == DBNull.Value)
                return 1 + seed;
            else
                return Convert.ToInt32(i);
        }

        public static string LinkHtml(int pcount, int pindex, int PGroup) {

            string before = string.Empty;  //设置首页和上一页
            string after = string.Empty;   //设置下一页和尾页    
            StringBuilder sb = new StringBuilder();  //设置中间数字页           
            int fi;//first index
            int fe;//font end

            //页数范围处理逻辑
            fi = pindex - PGroup;
            // The window is pindex±PGroup, clamped to [1,pcount]. For pcount 10, pindex 5 and
            // PGroup 2, fi is 3 and fe is 7.
            if (fi < 1) fi = 1;
            fe = pindex + PGroup;
            if (fe > pcount) fe = pcount;

            if (fi > 1) {
                // fi>1 only when pindex-PGroup>1, so the "<" link goes to fi (page 3 in the
                // example); "|<<" goes to page 1.
                before = "<a class=\"prev\" href=\"javascript:void(null)\" onclick=\"OnSub(1); return false;\">|<<</a>  <a href=\"javascript:void(null)\" onclick=\"OnSub(" + (pindex - PGroup > 1 ? pindex - PGroup : 1) + "); return false;\"><</a>";
            }
            if (fe < pcount) {
                // Likewise ">" goes to fe (page 7) and ">>|" goes to pcount (page 10). The links
                // call the client-side OnSub(n).
                after = " <a class=\"next\" href=\"javascript:void(null)\" onclick=\"OnSub(" + (pindex + PGroup > pcount ? pcount : pindex + PGroup) + "); return false;\">></a>  <a class=\"last\"  href=\"javascript:void(null)\" onclick=\"OnSub(" + pcount + "); return false;\">>>|</a> ";
            }
            // The current page is shown bold rather than as a link. With pcount 0, fe becomes 0
            // and no numbers are written.
            for (int i = fi; i <= fe; i++) {
                if (i == pindex) {
                    sb.Append("<strong>" + i + "</strong>");
                } else {
                    sb.Append(string.Format(" <a href=\"javascript:void(null)\" onclick=\"OnSub({0}); return false;\">{0}</a> ", i));
                }
            }
            return before + sb.ToString() + after;
        }

        /// <summary>
        /// 标记网站名称
        /// </summary>
        public static void GetMappInfo() {
            // Runs once per session. It stores the title in "mapp" and then sets the shared key
            // flag.
            if (HttpContext.Current.Session["mapp"] == null) {
                using (SQLiteConnection sconn = new SQLiteConnection(DBConnStr)) {
                    if (SQLiteHelper.usePwd) {
                        // The password is set before any query, as the database needs it when
                        // usePwd is on.
                        sconn.SetPassword(SQLiteHelper.dbpwd);
                    }
                    HttpContext.Current.Session["mapp"] = SQLiteHelper.ExecuteScalar(sconn, CommandType.Text, "select title from site_info limit 1");
                    //检查是否合法的域名

                    key = ((SQLiteHelper.ExecuteScalar(sconn, CommandType.Text, "select key from site_info limit 1")).ToString().Replace("-", "").ToLower())
                            == Encryption.HashPassword(Host.Replace("www.", ""), "sha1").ToLower().Substring(0, 25);
                }
            }
        }

        public static string AddKeys(string keys) {
            // Puts the given value as is into the content attribute of a meta tag; AddDesc and
            // AddDate do the same.
            return "<meta name=\"Keywords\" content=\"" + keys + "\"/>";
        }

        public static string AddDesc(string desc) {
            return "<meta name=\"Description\" content=\"" + desc + "\"/>";
        }

        public static string AddDate(string date) {
            return "<meta name=\"date\" content=\"" + date + "\"/>";
        }

        /// <summary>
        /// 检查ip是否被锁定
        /// </summary>
        internal static bool CheckIpLock(SQLiteConnection conn, string ip) {
            // Counts rows for this ip stamped with today's day of year whose Errcount has reached
            // the IpErrCount setting. Any count other than "0" means locked, and a lock ends once
            // the day stamp no longer matches.
            string cmdText = string.Format("select count(*) from Sys_Ip_Error where ip=@ip and Errcount>={1} and dtime={0}",
                    DateTime.Now.DayOfYear, IpErrCount);

            return !(SQLiteHelper.ExecuteScalar(conn, CommandType.Text, cmdText, new SQLiteParameter("@ip", ip)).ToString().Equals("0"));

        }

        internal static void AddLoginError(SQLiteConnection conn, string ip) {
            // A row stamped today is incremented. A row from another day is reset to 1 and stamped
            // today. With no row at all, a new one is inserted with a count of 1.
            if (SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(*) from Sys_Ip_Error where ip=@ip and dtime=" + DateTime.Now.DayOfYear, new SQLiteParameter("@ip", ip)).ToString() != "0") {
                SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "update Sys_Ip_Error set Errcount=Errcount+1 where ip=@ip", new SQLiteParameter("@ip", ip));
            } else {
                if (SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(*) from Sys_Ip_Error where ip=@ip", new SQLiteParameter("@ip", ip)).ToString() != "0") {
                    SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "update Sys_Ip_Error set Errcount=1,dtime=" + DateTime.Now.DayOfYear + " where ip=@ip", new SQLiteParameter("@ip", ip));
                } else {
                    SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "insert into Sys_Ip_Error(ip,Errcount,dtime) values(@ip,1,"
                            + System.DateTime.Now.DayOfYear + ")", new SQLiteParameter("@ip", ip));
                }
            }
        }

        internal static void ClearIpError(SQLiteConnection conn, string ip) {
            // Sets the count to 0 and stamps today; if the ip has no row, nothing changes.
            SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "update Sys_Ip_Error set errcount=0,dtime='" + System.DateTime.Now.DayOfYear + "' where ip=@ip", new SQLiteParameter("@ip", ip));
        }
    }
}
